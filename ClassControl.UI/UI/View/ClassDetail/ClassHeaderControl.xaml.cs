/*
 * Header for a class detail view that shows a name, an optional description and an optional vector
 * icon, and passes the command bar's back button on as its own event. The description and both
 * icon properties have change callbacks that apply their values to named XAML elements. Each
 * update method returns early while those elements are null. The constructor applies the
 * description layout once, but the icon is applied only after the icon string or color id changes
 * from its default.
 */
using ClassControl.Common;
using ClassControl.CommonUtils.Helpers;
using ClassControl.UI.CommonUtils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Samsung.OneUI.WinUI.Controls;
using System;
using Windows.UI.Text;

namespace ClassControl.UI.View.ClassDetail
{
    public sealed partial class ClassHeaderControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender whenever the command bar reports its back button,
        /// carrying no event data.
        /// </summary>
        public event EventHandler? BackButtonClick;

        public static readonly DependencyProperty ClassNameProperty =
            DependencyProperty.Register("ClassName", typeof(string), typeof(ClassHeaderControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClassDescriptionProperty =
            DependencyProperty.Register("ClassDescription", typeof(string), typeof(ClassHeaderControl),
                new PropertyMetadata(string.Empty, OnClassDescriptionChanged));

        public static readonly DependencyProperty ClassIconProperty =
            DependencyProperty.Register("ClassIcon", typeof(string), typeof(ClassHeaderControl),
                new PropertyMetadata(string.Empty, OnClassIconChanged));

        /// <summary>
        /// Defaults to 1. Callbacks fire only on change, so while the id stays 1 the icon is
        /// colored only when ClassIcon changes.
        /// </summary>
        public static readonly DependencyProperty ClassIconColorIdProperty =
            DependencyProperty.Register("ClassIconColorId", typeof(int), typeof(ClassHeaderControl),
                new PropertyMetadata(1, OnClassIconChanged));

        public string ClassName
        {
            get => (string)GetValue(ClassNameProperty);
            set => SetValue(ClassNameProperty, value);
        }

        public string ClassDescription
        {
            get => (string)GetValue(ClassDescriptionProperty);
            set => SetValue(ClassDescriptionProperty, value);
        }

        public string ClassIcon
        {
            get => (string)GetValue(ClassIconProperty);
            set => SetValue(ClassIconProperty, value);
        }

        public int ClassIconColorId
        {
            get => (int)GetValue(ClassIconColorIdProperty);
            set => SetValue(ClassIconColorIdProperty, value);
        }



        public ClassHeaderControl()
        {
            this.InitializeComponent();

            if (CommandBarONEUI != null)
            {
                CommandBarONEUI.BackButtonEvent += CommandBar_BackButtonEvent;
                CommandBarExtensions.RemoveBackButtonToolTip(CommandBarONEUI);
            }

            // Sets up the collapsed state for the empty default description, because the change
            // callback does not run for the initial value.
            UpdateDescriptionLayout();
        }

        private static void OnClassDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassHeaderControl control)
            {
                control.UpdateDescriptionLayout();
            }
        }

        private void UpdateDescriptionLayout()
        {
            if (DescriptionTextBlock == null || CommandBarONEUI == null)
                return;

            // Null and empty descriptions both collapse the text block, and either branch leaves
            // the bar content left-aligned.
            if (string.IsNullOrEmpty(ClassDescription))
            {
                DescriptionTextBlock.Visibility = Visibility.Collapsed;
                CommandBarONEUI.HorizontalContentAlignment = HorizontalAlignment.Left;
            }
            else
            {
                DescriptionTextBlock.Visibility = Visibility.Visible;
                CommandBarONEUI.HorizontalContentAlignment = HorizontalAlignment.Left;
            }
        }

        private static void OnClassIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ClassHeaderControl control)
            {
                control.UpdateClassIcon();
            }
        }

        private void UpdateClassIcon()
        {
            if (ClassIconBorder == null || ClassIconPath == null)
                return;

            // The XAML converter parses the icon string as path markup, and an empty string hides
            // the whole bordered icon.
            if (!string.IsNullOrEmpty(ClassIcon))
            {
                ClassIconPath.Data = (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), ClassIcon);
                ClassIconBorder.Visibility = Visibility.Visible;
            }
            else
            {
                ClassIconBorder.Visibility = Visibility.Collapsed;
            }

            // Colors are applied whether or not an icon is shown, so the border keeps a background
            // matching the color id even while collapsed. A failed color lookup is logged, and the
            // previous brushes stay in place.
            try
            {
                // Only the first brush of the returned pair is used, as the path fill, and the
                // background comes from a separate gradient lookup.
                var (foregroundBrush, _) = IconHelper.GetColorsByColorId(ClassIconColorId);
                var backgroundBrush = IconHelper.GetNoticeIconBgGradient(ClassIconColorId);

                if (backgroundBrush != null)
                {
                    ClassIconBorder.Background = backgroundBrush;
                }

                if (foregroundBrush != null && ClassIconPath != null)
                {
                    ClassIconPath.Fill = foregroundBrush;
                }
            }
            catch (Exception ex)
            {
                Logger.E($"[ClassHeaderControl] Error updating class icon: {ex.Message}");
            }
        }

        /// <summary>
        /// Re-raises the event from this control, so parents subscribe to the header rather than to
        /// its inner command bar.
        /// </summary>
        private void CommandBar_BackButtonEvent(object sender, EventArgs e)
        {
            BackButtonClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
