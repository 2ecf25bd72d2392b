using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;
using ClassControl.Domain.Enums;
using ClassControl.Domain.Enums.Classroom;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models.Classroom;
using ClassControl.Provider;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using System;
using System.Numerics;

namespace ClassControl.UI.View.Student.Components;

public sealed partial class ClassCard : UserControl, IComponentConnector
{
    /// <summary>
    /// Event raised when the class card is clicked
    /// </summary>
    public event EventHandler<Domain.Models.Classroom.Classroom>? ClassCardClicked;

    /// <summary>
    /// The classroom to display, bound from the parent control
    /// </summary>
    public Domain.Models.Classroom.Classroom Room
    {
        get => (Domain.Models.Classroom.Classroom)GetValue(ClassInfoProperty);
        set => SetValue(ClassInfoProperty, value);
    }

    /// <summary>
    /// Dependency property for binding classroom data
    /// </summary>
    public static readonly DependencyProperty ClassInfoProperty = DependencyProperty.Register(
        nameof(Room),
        typeof(Domain.Models.Classroom.Classroom),
        typeof(ClassCard),
        new PropertyMetadata(null, ClassInfoPropertyChanged));

    /// <summary>
    /// Initializes a new instance of the ClassCard class
    /// </summary>
    public ClassCard()
    {
        InitializeComponent();
        
        UpdateIcon();
        UpdateGradient();
    }

    /// <summary>
    /// Handles changes to the ClassInfo dependency property
    /// </summary>
    private static void ClassInfoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ClassCard card)
        {
            card.UpdateIcon();
            card.UpdateGradient();
            card.UpdateStatusVisibility();
        }
    }

    /// <summary>
    /// Updates the card icon based on the classroom icon ID
    /// </summary>
    private void UpdateIcon()
    {
        if (Room != null)
        {
            if (!string.IsNullOrEmpty(Room.Icon))
            {
                ClassCardIcon.Data = (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), Room.Icon);
                return;
            }

            if (Room.ClassroomIcon is not null)
            {
                string icon = IconHelper.GetIconById(Room.ClassroomIcon!.IconId);
                Room.Icon = icon;
                ClassCardIcon.Data = (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), icon);
            }
        }
    }

    /// <summary>
    /// Updates the gradient based on the classroom icon ID
    /// </summary>
    private void UpdateGradient()
    {
        try
        {
            if (Room == null)
            {
                return;
            }

            // Apply a default color if ClassroomIcon is null
            var (borderBrush, bgBrush) = IconHelper.GetColorsByColorId(
                Room.ClassroomIcon?.IconColorId ?? 1);

            if (borderBrush != null && ClassCardIcon != null)
            {
                ClassCardIcon.Foreground = borderBrush;
            }

            if (bgBrush != null && ClassCardBorder != null)
            {
                ClassCardBorder.Background = bgBrush;
            }
        }
        catch (Exception ex)
        {
            Logger.E(ex, $"[UpdateGradient] Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates the status indicator visibility
    /// </summary>
    private void UpdateStatusVisibility()
    {
        if (Room != null)
        {
            // Only show status indicator if the class is active/open
            StatusBorder.Visibility = Room.Status == ClassroomStatus.InProgress
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
    
    /// <summary>
    /// Handles click events on the class card
    /// </summary>
    private void ClassCard_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (e != null) e.Handled = true;

        var room = Room;
        if (room == null) return;

        if (ServiceProvider.Repository.GetCurrentState() != NavigationState.StudentClassroomChoose)
        {
            return;
        }

        try
        {
            ServiceProvider.Repository.NavigateTo(NavigationState.StudentClassRoom, ServiceProvider.Repository.GetRoomById(room.Id.ToString()));
        }
        catch (Exception navEx)
        {
            Logger.E(navEx, "ClassCard navigation error");
        }
    }
    
    /// <summary>
    /// Disables elevation shadows for the class card
    /// </summary>
    public void DisableShadow()
    {
        RootBorder.Shadow = null;
        RootBorder.Translation = new System.Numerics.Vector3(0, 0, 0);
    }
    
    /// <summary>
    /// Enables elevation shadows for the class card
    /// </summary>
    public void EnableShadow()
    {
        RootBorder.Shadow = new ThemeShadow();
        RootBorder.Translation = new System.Numerics.Vector3(0, 0, 8);
    }

    /// <summary>
    /// Handles keyboard events for accessibility
    /// </summary>
    private void RootBorder_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Handle Enter key for keyboard accessibility
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            ClassCard_Tapped(null, null);
            e.Handled = true;
        }
    }
}
