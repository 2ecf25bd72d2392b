using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClassControl.Common;
using ClassControl.CommonUtils;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Input;
using Samsung.OneUI.WinUI.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Core;

namespace ClassControl.CommonUtils.Helpers;

/// <summary>
/// Provides helper methods for creating and showing dialogs with standardized content layouts.
/// </summary>
public static class DialogHelper
{
    /// <summary>
    /// Defines a delegate for handling dialog button click events.
    /// </summary>
    /// <param name="dialog">The dialog instance.</param>
    /// <param name="args">The event arguments for the button click event.</param>
    /// <returns>True to allow the dialog to close, false to keep it open.</returns>
    public delegate Task<bool> DialogButtonClickHandler(OneUIDialog dialog, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args);

    /// <summary>
    /// Defines a delegate for dialog creation callback.
    /// </summary>
    /// <param name="dialog">The created dialog instance.</param>
    public delegate void DialogCreatedCallback(OneUIDialog dialog);

    private static OneUIDialog? _currentDialog;

    #region Predefined Content Methods

    /// <summary>
    /// Sets the button texts and types for a dialog.
    /// </summary>
    private static void SetDialogButtonProperties(OneUIDialog dialog, string[] buttonTexts, FlatButtonType[]? buttonTypes)
    {
        if (buttonTexts.Length > 0)
            dialog.Action1ButtonText = buttonTexts[0];
        
        if (buttonTexts.Length > 1)
            dialog.Action2ButtonText = buttonTexts[1];
        
        if (buttonTypes != null)
        {
            if (buttonTypes.Length > 0)
                dialog.Action1ButtonType = buttonTypes[0];
            
            if (buttonTypes.Length > 1)
                dialog.Action2ButtonType = buttonTypes[1];
        }
    }

    /// <summary>
    /// Creates radio button content for selection-based dialogs (like screen share option).
    /// </summary>
    /// <param name="choices">The list of choices to display.</param>
    /// <param name="groupName">The radio button group name.</param>
    /// <param name="selectedValue">The currently selected value.</param>
    /// <param name="onSelectionChanged">Callback when selection changes.</param>
    /// <returns>The radio button content UIElement.</returns>
    public static UIElement CreateCommonRadioContent(List<string> choices, string groupName, string selectedValue, Action<string> onSelectionChanged)
    {
        var mainPanel = new StackPanel { Spacing = (double)Application.Current.Resources["DialogSpacing"] };
        var radioPanel = new StackPanel { 
            Spacing = (double)Application.Current.Resources["DialogSpacing"],
            Margin = (Thickness)Application.Current.Resources["DialogRadioButtonLastMargin"]
        };

        for (int i = 0; i < choices.Count; i++)
        {
            var option = choices[i];
            var radioButton = new RadioButton
            {
                Content = option,
                GroupName = groupName,
                Margin = i == choices.Count - 1 ? (Thickness)Application.Current.Resources["DialogRadioButtonLastMargin"]
                    : (Thickness)Application.Current.Resources["DialogRadioButtonMargin"]
            };
            
            radioButton.Checked += (s, args) =>
            {
                if (s is RadioButton rb && rb.IsChecked.Value)
                    onSelectionChanged?.Invoke(rb.Content.ToString()!);
            };

            if (option == selectedValue)
                radioButton.IsChecked = true;

            radioPanel.Children.Add(radioButton);
        }

        mainPanel.Children.Add(radioPanel);
        return mainPanel;
    }

    /// <summary>
    /// Creates simple text content for message dialogs.
    /// </summary>
    /// <param name="text">The text to display.</param>
    /// <returns>The text content UIElement.</returns>
    public static UIElement CreateCommonTextContent(string text)
    {
        var content = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Margin = (Thickness)Application.Current.Resources["DialogContentMargin"]
        };
        return content;
    }

    /// <summary>
    /// Shows a generalized dialog with the specified configuration.
    /// </summary>
    /// <param name="page">The page to show the dialog on.</param>
    /// <param name="title">The dialog title.</param>
    /// <param name="content">The content to display.</param>
    /// <param name="buttonTexts">The texts for Action1 and Action2 buttons.</param>
    /// <param name="dialogHandler">The element the dialog is handled by and positioned against.</param>
    /// <param name="buttonTypes">The button types to use (optional - defaults to Normal).</param>
    /// <returns>The dialog result.</returns>
    public static async Task<OneUIContentDialogResult> ShowGeneralizedDialog(
        Page page,
        string title,
        UIElement content,
        string[] buttonTexts,
        object dialogHandler,
        FlatButtonType[]? buttonTypes = null)
    {
        try
        {
            // Create the OneUIDialog
            _currentDialog = new OneUIDialog
            {
                XamlRoot = page.XamlRoot,
                Title = title,
                Content = content,
                IsLightDismissEnabled = false,
                DialogHandler = (FrameworkElement)dialogHandler
            };

            // Set button texts and types
            SetDialogButtonProperties(_currentDialog, buttonTexts, buttonTypes);

            // Calculate position based on content height and available space
            var position = CalculateDialogPosition(dialogHandler as UIElement, content, page);
            _currentDialog.Position = position;

            // Show the dialog
            var result = await _currentDialog.ShowAsync();

            return result;
        }
        catch (Exception)
        {
            // Handle errors gracefully
            return OneUIContentDialogResult.Cancel;
        }
    }

    /// <summary>
    /// Closes the current dialog if one is open.
    /// </summary>
    public static void CloseCurrentDialog()
    {
        try
        {
            if (_currentDialog != null)
            {
                // Hide the dialog first to ensure it closes immediately
                _currentDialog.Hide();
                _currentDialog = null;
                Logger.I("[DialogHelper] Current dialog closed");
            }
        }
        catch (Exception ex)
        {
            Logger.E($"[DialogHelper] Error closing current dialog: {ex.Message}");
            // Still set to null even if close fails to prevent memory leaks
            _currentDialog = null;
        }
    }

    /// <summary>
    /// Calculates the optimal dialog position based on available space.
    /// </summary>
    /// <param name="targetElement">The UI element that triggered dialog (e.g. stack item).</param>
    /// <param name="dialogContent">The dialog content to measure.</param>
    /// <param name="page">The page to check available space on.</param>
    /// <returns>The optimal dialog position.</returns>
    public static DialogPosition CalculateDialogPosition(UIElement targetElement, UIElement dialogContent, FrameworkElement page)
    {
        try
        {
            // Get the position of the target element relative to the page
            var elementPosition = targetElement.TransformToVisual(page).TransformPoint(new Point(0, 0));

            // Measure the dialog content height
            dialogContent.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double dialogContentHeight = dialogContent.DesiredSize.Height;
            
            // Get page height
            double pageHeight = page.ActualHeight;

            // Calculate available space below and above the element
            double targetElementHeight = (targetElement as FrameworkElement)?.ActualHeight ?? 0;
            double spaceBelow = pageHeight - (elementPosition.Y + targetElementHeight);
            // Position above if space below is insufficient but element is not at the very top
            if (spaceBelow < dialogContentHeight && elementPosition.Y > dialogContentHeight)
            {
                return DialogPosition.Above;
            }
            else // Default to Below
            {
                return DialogPosition.Below;
            }
        }
        catch
        {
            // Default to below on any error
            return DialogPosition.Below;
        }
    }

    /// <summary>
    /// Creates a dialog button with consistent styling.
    /// </summary>
    /// <param name="content">The button text content.</param>
    /// <param name="isPrimary">Whether this is the primary button (affects color scheme).</param>
    /// <returns>Styled Button control.</returns>
    public static Button CreateDialogButton(string content, bool isPrimary)
    {
        var button = new Button
        {
            Content = content,
            Width = (double)Application.Current.Resources["JoinClassDialogButtonWidth"],
            Height = (double)Application.Current.Resources["JoinClassDialogButtonHeight"],
            FontSize = (double)Application.Current.Resources["JoinClassDialogButtonFontSize"],
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            BorderThickness = new Thickness(0),
            BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
            IsEnabled = !isPrimary, // Set to true for secondary button initially
            Style = (Style)Application.Current.Resources["DialogButtonStyle"],
        };

        return button;
    }

    /// <summary>
    /// Creates a text input dialog content with a text field and an error message.
    /// </summary>
    /// <param name="header">The header text.</param>
    /// <param name="instruction">The instruction text.</param>
    /// <param name="placeholder">The placeholder text of the text field.</param>
    /// <param name="onTextChanged">Callback when the entered text changes.</param>
    /// <param name="primaryButton">The primary button.</param>
    /// <param name="secondaryButton">The secondary button.</param>
    /// <returns>InputDialogContent containing the UI element and control references.</returns>
    public static InputDialogContent CreateInputDialogContent(
        string header,
        string instruction,
        string placeholder,
        Action<string> onTextChanged,
        Button? primaryButton = null,
        Button? secondaryButton = null)
    {
        var result = new InputDialogContent();
        var grid = new Grid();

        // Header row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogHeaderRowHeight"]) });

        // Instruction row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogInstructionRowHeight"]) });

        // Input row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogInputRowHeight"]) });

        // Error message row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogErrorRowHeight"]) });

        // Button row
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Header
        var headerBorder = new Border();
        var headerText = new TextBlock
        {
            Text = header,
            FontSize = (double)Application.Current.Resources["JoinClassDialogHeaderFontSize"],
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        headerBorder.Child = headerText;
        Grid.SetRow(headerBorder, 0);
        grid.Children.Add(headerBorder);

        // Instruction
        var instructionBorder = new Border();
        var instructionText = new TextBlock
        {
            Text = instruction,
            TextWrapping = TextWrapping.Wrap,
            FontSize = (double)Application.Current.Resources["JoinClassDialogInstructionFontSize"],
            VerticalAlignment = VerticalAlignment.Stretch
        };
        instructionBorder.Child = instructionText;
        Grid.SetRow(instructionBorder, 1);
        grid.Children.Add(instructionBorder);

        // Text input
        var textField = new TextField
        {
            PlaceholderText = placeholder,
            TextWrapping = TextWrapping.NoWrap,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        textField.TextChanged += (s, e) =>
        {
            onTextChanged?.Invoke(textField.Text);
            if (result.ErrorTextBlock != null)
            {
                result.ErrorTextBlock.Visibility = Visibility.Collapsed;
            }
            textField.ErrorMessage = string.Empty;
        };
        result.TextField = textField;
        Grid.SetRow(textField, 2);
        grid.Children.Add(textField);

        // Error message TextBlock
        var errorTextBlock = new TextBlock
        {
            FontSize = (double)Application.Current.Resources["JoinClassDialogErrorFontSize"],
            Foreground = (Brush)Application.Current.Resources["ErrorColor"],
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
            Margin = (Thickness)Application.Current.Resources["JoinClassDialogErrorMargin"]
        };
        result.ErrorTextBlock = errorTextBlock;
        Grid.SetRow(errorTextBlock, 3);
        grid.Children.Add(errorTextBlock);

        // Add buttons if provided
        if (secondaryButton != null || primaryButton != null)
        {
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            if (secondaryButton != null)
            {
                result.SecondaryButton = secondaryButton;
                buttonPanel.Children.Add(secondaryButton);
            }
            if (secondaryButton != null && primaryButton != null)
            {
                var divider = new Rectangle
                {
                    Width = (double)Application.Current.Resources["JoinClassDialogDividerWidth"],
                    Height = (double)Application.Current.Resources["JoinClassDialogDividerHeight"],
                    Fill = (Brush)Application.Current.Resources["StudentHomeJoinDialogDividerColor"],
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = (Thickness)Application.Current.Resources["JoinClassDialogDividerMargin"]
                };
                buttonPanel.Children.Add(divider);
            }
            if (primaryButton != null)
            {
                result.PrimaryButton = primaryButton;
                buttonPanel.Children.Add(primaryButton);
            }

            Grid.SetRow(buttonPanel, 4);
            grid.Children.Add(buttonPanel);
        }

        result.Content = grid;
        return result;
    }

    /// <summary>
    /// Represents input dialog content with control references.
    /// </summary>
    public class InputDialogContent
    {
        public UIElement Content { get; set; } = null!;
        public TextField TextField { get; set; } = null!;
        public TextBlock? ErrorTextBlock { get; set; }
        public Button? PrimaryButton { get; set; }
        public Button? SecondaryButton { get; set; }
    }

    /// <summary>
    /// Represents digit input dialog content with control references.
    /// </summary>
    public class DigitInputDialogContent
    {
        public UIElement Content { get; set; } = null!;
        public List<TextBox> DigitBoxes { get; set; } = new List<TextBox>();
        public TextBlock? ErrorTextBlock { get; set; }
        public Button? PrimaryButton { get; set; }
        public Button? SecondaryButton { get; set; }
        private bool _isInErrorState = false;
        
        /// <summary>
        /// Gets the currently entered code from all digit boxes.
        /// </summary>
        /// <returns>The concatenated code string.</returns>
        public string GetCode()
        {
            return string.Concat(DigitBoxes.Select(box => box.Text ?? string.Empty));
        }

        /// <summary>
        /// Checks if all digit boxes have been filled.
        /// </summary>
        /// <returns>True if all digit boxes contain text, false otherwise.</returns>
        public bool IsCodeComplete()
        {
            return DigitBoxes.All(box => !string.IsNullOrEmpty(box.Text));
        }

        /// <summary>
        /// Clears all digit boxes of their content.
        /// </summary>
        public void ClearAll()
        {
            foreach (var box in DigitBoxes)
            {
                box.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sets all digit boxes to error state (red border).
        /// </summary>
        /// <param name="isError">Whether to set error state.</param>
        /// <param name="errorBrush">The brush to use for error border.</param>
        /// <param name="errorBackgroundBrush">The brush to use for error background (optional).</param>
        public void SetErrorState(bool isError, Brush errorBrush, Brush? errorBackgroundBrush = null)
        {
            _isInErrorState = isError;
            
            foreach (var box in DigitBoxes)
            {
                if (isError)
                {
                    box.BorderBrush = errorBrush;
                    box.Foreground = errorBrush;
                    
                    if (errorBackgroundBrush != null)
                    {
                        box.Background = errorBackgroundBrush;
                    }
                }
                else
                {
                    box.BorderBrush = (Brush)Application.Current.Resources["ClassDetailVideoContainer"];
                    
                    box.ClearValue(TextBox.ForegroundProperty);
                    box.ClearValue(TextBox.BackgroundProperty);
                }
            }
        }

        /// <summary>
        /// Gets whether the digit boxes are currently in error state.
        /// </summary>
        public bool IsInErrorState => _isInErrorState;
    }

    /// <summary>
    /// Represents message dialog content with control references.
    /// </summary>
    public class MessageDialogContent
    {
        public UIElement Content { get; set; } = null!;
        public Button? PrimaryButton { get; set; }
        public Button? SecondaryButton { get; set; }
    }

    /// <summary>
    /// Creates a digit input dialog content with field.
    /// </summary>
    /// <param name="header">The header text.</param>
    /// <param name="instruction">The instruction text.</param>
    /// <param name="digitCount">The number of digit boxes to create (default 6).</param>
    /// <param name="onCodeCompletenessChanged">Callback when code completeness changes.</param>
    /// <param name="primaryButton">The primary button.</param>
    /// <param name="secondaryButton">The secondary button.</param>
    /// <returns>DigitInputDialogContent containing the UI element and control references.</returns>
    public static DigitInputDialogContent CreateDigitInputDialogContent(
        string header,
        string instruction,
        int digitCount,
        Action<bool> onCodeCompletenessChanged,
        Button? primaryButton = null,
        Button? secondaryButton = null)
    {
        var result = new DigitInputDialogContent();
        var grid = new Grid();

        // Header row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogHeaderRowHeight"]) }); 

        // Instruction row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogInstructionRowHeight"]) }); 

        // Digit input row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogInputRowHeight"]) });

        // Error message row
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["JoinClassDialogErrorRowHeight"]) }); 

        // Button row
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Header
        var headerBorder = new Border();
        var headerText = new TextBlock
        {
            Text = header,
            FontSize = (double)Application.Current.Resources["JoinClassDialogHeaderFontSize"],
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        headerBorder.Child = headerText;
        Grid.SetRow(headerBorder, 0);
        grid.Children.Add(headerBorder);

        // Instruction
        var instructionBorder = new Border();
        var instructionText = new TextBlock
        {
            Text = instruction,
            TextWrapping = TextWrapping.Wrap,
            FontSize = (double)Application.Current.Resources["JoinClassDialogInstructionFontSize"],
            VerticalAlignment = VerticalAlignment.Stretch
        };
        instructionBorder.Child = instructionText;
        Grid.SetRow(instructionBorder, 1);
        grid.Children.Add(instructionBorder);

        // Create individual digit boxes container
        var digitContainer = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = (Thickness)Application.Current.Resources["JoinClassDialogDigitBoxPadding"],
            Spacing = (double)Application.Current.Resources["JoinClassDialogDigitBoxSpacing"]
        };

        // Resource values shared by all digit boxes
        var digitBoxWidth = (double)Application.Current.Resources["JoinClassDialogDigitBoxWidth"];
        var digitBoxHeight = (double)Application.Current.Resources["JoinClassDialogDigitBoxHeight"];
        var digitBoxFontSize = (double)Application.Current.Resources["JoinClassDialogDigitBoxFontSize"];
        var digitBoxCornerRadius = (CornerRadius)Application.Current.Resources["JoinClassDialogDigitBoxCornerRadius"];
        _ = (Thickness)Application.Current.Resources["JoinClassDialogDigitBoxPadding"];
        var placeholderBrush = (Brush)Application.Current.Resources["JoinClassDialogDigitBoxPlaceholderBrush"];
        _ = (Brush)Application.Current.Resources["ClassDetailVideoContainer"];
        _ = (Brush)Application.Current.Resources["JoinClassDialogDigitBoxFocusedBorderBrush"];
        var textForegroundBrush = (Brush)Application.Current.Resources["JoinDialogueTextForeground"];
        var digitBoxBorderBrush = (Brush)Application.Current.Resources["ClassDetailVideoContainer"];

        for (int i = 0; i < digitCount; i++)
        {
            int index = i;
            var digitBox = new TextBox
            {
                Width = digitBoxWidth,
                MinWidth = 0, // Prevent minimum width constraints
                Height = digitBoxHeight,
                FontSize = digitBoxFontSize,
                FontWeight = Microsoft.UI.Text.FontWeights.Normal,
                Foreground = textForegroundBrush,
                TextAlignment = TextAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                MaxLength = 1,
                CornerRadius = digitBoxCornerRadius,
                PlaceholderText = "-",
                PlaceholderForeground = placeholderBrush,
                BorderThickness = new Thickness(2),
                BorderBrush = digitBoxBorderBrush,
                Style = (Style)Application.Current.Resources["DigitInputBoxStyle"],
                IsReadOnly = true // Disable ability to move cursor within text
            };

            // Handle text changed event for auto-focus
            digitBox.TextChanged += (s, e) =>
            {
                if (result.ErrorTextBlock != null)
                {
                    result.ErrorTextBlock.Visibility = Visibility.Collapsed;
                }
                
                if (result.IsInErrorState)
                {
                    result.SetErrorState(false, null!, null);
                }
                
                if (digitBox.Text.Length > 0 && index < digitCount - 1)
                {
                    result.DigitBoxes[index + 1].Focus(FocusState.Programmatic);
                }
                onCodeCompletenessChanged?.Invoke(result.IsCodeComplete());
            };

            // Handle navigation and backspace
            digitBox.KeyDown += async (s, e) =>
            {
                // Handle Ctrl+V paste
                if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control).HasFlag(CoreVirtualKeyStates.Down) && 
                    e.Key == VirtualKey.V)
                {
                    e.Handled = true;
                    try
                    {
                        var dataPackageView = Clipboard.GetContent();
                        if (dataPackageView.Contains(StandardDataFormats.Text))
                        {
                            var text = await dataPackageView.GetTextAsync();
                            text = text?.Trim() ?? string.Empty;
                        
                            if (text.Length > 0)
                            {
                                // Fill the boxes from the current one onwards and move focus past the pasted text.
                                for (int j = 0; j < text.Length && index + j < digitCount; j++)
                                {
                                    result.DigitBoxes[index + j].Text = text[j].ToString();
                                }
                                int targetIndex = Math.Min(index + text.Length, digitCount - 1);
                                result.DigitBoxes[targetIndex].Focus(FocusState.Programmatic);
                                onCodeCompletenessChanged?.Invoke(result.IsCodeComplete());
                            }
                        }
                    }
                    catch
                    {
                        Logger.E("Clipboard Paste an unexpected error occured");
                    }
                    return;
                }
                
                if (e.Key == VirtualKey.Back)
                {
                    e.Handled = true;
                    // If current field is empty and not the first, move to previous
                    if (string.IsNullOrEmpty(digitBox.Text) && index > 0)
                    {
                        result.DigitBoxes[index - 1].Text = string.Empty;
                        result.DigitBoxes[index - 1].Focus(FocusState.Programmatic);
                    }
                    else
                    {
                        digitBox.Text = string.Empty;
                    }
                }
                else if (e.Key == VirtualKey.Left && index > 0)
                {
                    e.Handled = true;
                    result.DigitBoxes[index - 1].Focus(FocusState.Programmatic);
                }
                else if (e.Key == VirtualKey.Right && index < digitCount - 1)
                {
                    e.Handled = true;
                    result.DigitBoxes[index + 1].Focus(FocusState.Programmatic);
                }
                else if (e.Key == VirtualKey.Delete)
                {
                    e.Handled = true;
                    digitBox.Text = string.Empty;
                }
                else
                {
                    var key = e.Key;
                    char? newChar = null;
                    if (key >= VirtualKey.Number0 && key <= VirtualKey.Number9)
                        newChar = (char)('0' + (key - VirtualKey.Number0));
                    else if (key >= VirtualKey.NumberPad0 && key <= VirtualKey.NumberPad9)
                        newChar = (char)('0' + (key - VirtualKey.NumberPad0));
                    else if (key >= VirtualKey.A && key <= VirtualKey.Z)
                    {
                        bool shift = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down);
                        newChar = (char)(shift ? 'A' + (key - VirtualKey.A) : 'a' + (key - VirtualKey.A));
                    }

                    if (newChar.HasValue)
                    {
                        e.Handled = true;
                        digitBox.Text = newChar.Value.ToString();
                        if (index < digitCount - 1)
                        {
                            result.DigitBoxes[index + 1].Focus(FocusState.Programmatic);
                        }
                        onCodeCompletenessChanged?.Invoke(result.IsCodeComplete());
                    }
                }
            };

            // Focus styling
            var focusBrush = (Brush)Application.Current.Resources["JoinDialogueSelectedBorder"];
            var defaultBorderBrush = (Brush)Application.Current.Resources["ClassDetailVideoContainer"];
            
            digitBox.GotFocus += (s, e) =>
            {
                if (!result.IsInErrorState)
                {
                    digitBox.BorderBrush = focusBrush;
                }
            };
            digitBox.LostFocus += (s, e) =>
            {
                if (!result.IsInErrorState)
                {
                    digitBox.BorderBrush = defaultBorderBrush;
                }
            };

            result.DigitBoxes.Add(digitBox);
            digitContainer.Children.Add(digitBox);
        }

        Grid.SetRow(digitContainer, 2);
        grid.Children.Add(digitContainer);

        // Error message TextBlock for incorrect code
        var errorTextBlock = new TextBlock
        {
            FontSize = (double)Application.Current.Resources["JoinClassDialogErrorFontSize"],
            Foreground = (Brush)Application.Current.Resources["ErrorColor"],
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Visibility = Visibility.Collapsed,
            Margin = (Thickness)Application.Current.Resources["JoinClassDialogErrorMargin"]
        };
        result.ErrorTextBlock = errorTextBlock;
        Grid.SetRow(errorTextBlock, 3);
        grid.Children.Add(errorTextBlock);

        // Add buttons if provided
        if (secondaryButton != null || primaryButton != null)
        {
            var buttonPanel = new StackPanel 
            { 
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            
            if (secondaryButton != null)
            {
                result.SecondaryButton = secondaryButton;
                buttonPanel.Children.Add(secondaryButton);
            }
            if (secondaryButton != null && primaryButton != null)
            {
                var divider = new Rectangle
                {
                    Width = (double)Application.Current.Resources["JoinClassDialogDividerWidth"],
                    Height = (double)Application.Current.Resources["JoinClassDialogDividerHeight"],
                    Fill = (Brush)Application.Current.Resources["StudentHomeJoinDialogDividerColor"],
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = (Thickness)Application.Current.Resources["JoinClassDialogDividerMargin"]
                };
                buttonPanel.Children.Add(divider);
            }
            if (primaryButton != null)
            {
                result.PrimaryButton = primaryButton;
                buttonPanel.Children.Add(primaryButton);
            }
            
            Grid.SetRow(buttonPanel, 4);
            grid.Children.Add(buttonPanel);
        }

        result.Content = grid;
        return result;
    }

    /// <summary>
    /// Creates a message dialog content with a header and instruction text.
    /// </summary>
    /// <param name="header">The header text.</param>
    /// <param name="instruction">The instruction text.</param>
    /// <param name="primaryButton">The primary button.</param>
    /// <param name="secondaryButton">The secondary button.</param>
    /// <returns>MessageDialogContent containing the UI element and control references.</returns>
    public static MessageDialogContent CreateMessageDialogContent(
        string header,
        string instruction,
        Button? primaryButton = null,
        Button? secondaryButton = null)
    {
        var result = new MessageDialogContent();
        var grid = new Grid();

        // Header row
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Header

        // Instruction row
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Instruction
        // Button row
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Header
        var headerBorder = new Border();
        var headerText = new TextBlock
        {
            Text = header,
            FontSize = (double)Application.Current.Resources["ScreenShareDialogHeaderFontSize"],
            FontWeight = Microsoft.UI.Text.FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Stretch,
            Foreground = (Brush)Application.Current.Resources["ClassDetailNoticeText"]
        };
        headerBorder.Child = headerText;
        Grid.SetRow(headerBorder, 0);
        grid.Children.Add(headerBorder);

        // Instruction
        var instructionBorder = new Border();
        var instructionText = new TextBlock
        {
            Text = instruction,
            TextWrapping = TextWrapping.Wrap,
            FontSize = (double)Application.Current.Resources["ScreenShareDialogInstructionFontSize"],
            VerticalAlignment = VerticalAlignment.Stretch,
            Foreground = (Brush)Application.Current.Resources["ClassDetailNoticeText"],
            Padding = (Thickness)Application.Current.Resources["ScreenShareDialogInstructionPadding"]
        };
        instructionBorder.Child = instructionText;
        Grid.SetRow(instructionBorder, 1);
        grid.Children.Add(instructionBorder);

        // Add buttons if provided
        if (primaryButton != null)
        {
            // If no secondary button, let the primary button size to its content
            if (secondaryButton == null)
            {
                primaryButton.Width = double.NaN; // Use Auto width
                primaryButton.MinWidth = 200; // Set minimum width to ensure visibility
                primaryButton.HorizontalAlignment = HorizontalAlignment.Center;
            }

            result.PrimaryButton = primaryButton;
            var buttonPanel = new StackPanel 
            { 
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = (Thickness)Application.Current.Resources["ScreenShareDialogButtonMargin"]
            };
            if (secondaryButton != null)
            {
                result.SecondaryButton = secondaryButton;
                buttonPanel.Children.Add(secondaryButton);
            }
            if (secondaryButton != null)
            {
                var divider = new Rectangle
                {
                    Width = (double)Application.Current.Resources["JoinClassDialogDividerWidth"],
                    Height = (double)Application.Current.Resources["JoinClassDialogDividerHeight"],
                    Fill = (Brush)Application.Current.Resources["StudentHomeJoinDialogDividerColor"],
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = (Thickness)Application.Current.Resources["JoinClassDialogDividerMargin"]
                };
                buttonPanel.Children.Add(divider);
            }
            buttonPanel.Children.Add(primaryButton);
            Grid.SetRow(buttonPanel, 2);
            grid.Children.Add(buttonPanel);
        }

        result.Content = grid;
        return result;
    }

    /// <summary>
    /// Shows a dialog with custom click handlers for Action1 and Action2 buttons.
    /// </summary>
    /// <param name="page">The page to show the dialog on.</param>
    /// <param name="title">The dialog title.</param>
    /// <param name="content">The content to display.</param>
    /// <param name="buttonTexts">The texts for Action1 and Action2 buttons.</param>
    /// <param name="dialogHandler">The element the dialog is handled by.</param>
    /// <param name="buttonTypes">The button types to use (optional - defaults to Normal).</param>
    /// <param name="action1Handler">The handler for Action1 button click.</param>
    /// <param name="action2Handler">The handler for Action2 button click.</param>
    /// <param name="dialogCreatedCallback">Callback invoked after dialog is created but before ShowAsync.</param>
    /// <returns>The dialog result.</returns>
    public static async Task<OneUIContentDialogResult> ShowDialogWithCustomHandlers(
        Page page,
        string title,
        UIElement content,
        string[] buttonTexts,
        object dialogHandler,
        FlatButtonType[]? buttonTypes = null,
        DialogButtonClickHandler? action1Handler = null,
        DialogButtonClickHandler? action2Handler = null,
        DialogCreatedCallback? dialogCreatedCallback = null)
    {
        try
        {
            // Create the OneUIDialog
            _currentDialog = new OneUIDialog
            {
                XamlRoot = page.XamlRoot,
                Title = title,
                Content = content,
                IsLightDismissEnabled = false,
                DialogHandler = (FrameworkElement)dialogHandler
            };

            // Set standardized dialog dimensions
            _currentDialog.Width = (double)Application.Current.Resources["JoinClassDialogWidth"];
            _currentDialog.Height = (double)Application.Current.Resources["JoinClassDialogHeight"];
            _currentDialog.CornerRadius = (CornerRadius)Application.Current.Resources["JoinClassDialogCornerRadius"];

            // Set button texts and types
            SetDialogButtonProperties(_currentDialog, buttonTexts, buttonTypes);

            // Set position to center for all dialogs
            _currentDialog.Position = DialogPosition.Center;

            // Call the dialog created callback before showing
            dialogCreatedCallback?.Invoke(_currentDialog);

            // Add custom click handlers
            if (action1Handler != null)
            {
                _currentDialog.Action1ButtonClick += async (s, e) =>
                {
                    await action1Handler.Invoke(_currentDialog, null);
                    // Action1 typically closes the dialog (Cancel behavior)
                };
            }

            if (action2Handler != null)
            {
                _currentDialog.Action2ButtonClick += async (s, args) =>
                {
                    // The dialog waits for the handler's answer before it closes
                    var deferral = args.GetDeferral();
                    var shouldClose = await action2Handler.Invoke(_currentDialog, null);
                    if (!shouldClose)
                    {
                        // Cancel the close operation if action2Handler returns false
                        ((dynamic)args).Cancel = true;
                    }
                    deferral.Complete();
                };
            }

            // Show the dialog
            var result = await _currentDialog.ShowAsync();

            // Clear the dialog reference after showing
            _currentDialog = null;
            return result;
        }
        catch (Exception)
        {
            // Handle errors gracefully
            _currentDialog = null;
            return OneUIContentDialogResult.Cancel;
        }
    }
    #endregion

    public static async Task<OneUIContentDialogResult> ShowNetworDialog()
    {
        try
        {
            // create the message
            OneUIDialog dialog = new OneUIDialog()
            {
                XamlRoot = App.MainWindowRef?.Content?.XamlRoot,
                Title = ResourceHelper.GetString("DREAM_SCLS_HEADER_CONNECTION_TO_CLASS_LOST"),
                Content = ResourceHelper.GetString("DREAM_SCLS_BODY_CHECK_YOUR_NETWORK_CONNECTION_THEN_TRY_RECONNECTING"),
                Action1ButtonText = ResourceHelper.GetString("DREAM_SCLS_OPT_RECONNECT_ABB"),
            };
            var result = await dialog.ShowAsync();
            return result;
        }
        catch (Exception ex)
        {
            Logger.E($"[NetworkDialogService] Error showing network error dialog: {ex.Message}");
            return OneUIContentDialogResult.Cancel;
        }
    }
}
