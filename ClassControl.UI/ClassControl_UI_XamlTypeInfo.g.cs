namespace ClassControl.ClassControl_UI_XamlTypeInfo {
    using System;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Interop;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using Microsoft.UI.Xaml.Navigation;
    using Microsoft.UI.Xaml.Shapes;
    using Microsoft.UI.Xaml.Markup;
    using Microsoft.Graphics.Canvas.UI.Xaml;
    using WinUIEx;
    using Samsung.OneUI.WinUI.Controls;
    using Microsoft.UI.Input;
    using Microsoft.UI.Composition;

    internal partial class XamlTypeInfoProvider
    {
        private object get_92_ClassroomStudent_FirstName(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).FirstName;
        }
        private void set_92_ClassroomStudent_FirstName(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).FirstName = (string) Value;
        }
        private object get_93_ClassroomStudent_LastName(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).LastName;
        }
        private void set_93_ClassroomStudent_LastName(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).LastName = (string) Value;
        }
        private object get_94_ClassroomStudent_MiddleName(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).MiddleName;
        }
        private void set_94_ClassroomStudent_MiddleName(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).MiddleName = (string) Value;
        }
        private object get_95_ClassroomStudent_AccountType(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).AccountType;
        }
        private void set_95_ClassroomStudent_AccountType(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).AccountType = (string) Value;
        }
        private object get_96_ClassroomStudent_Nickname(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).Nickname;
        }
        private void set_96_ClassroomStudent_Nickname(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).Nickname = (string) Value;
        }
        private object get_97_ClassroomStudent_NicknameLower(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).NicknameLower;
        }
        private void set_97_ClassroomStudent_NicknameLower(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).NicknameLower = (string) Value;
        }
        private object get_98_ClassroomStudent_StudentName(object instance)
        {
            return ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).StudentName;
        }
        private void set_98_ClassroomStudent_StudentName(object instance, object Value)
        {
            ((ClassControl.Domain.Models.ControlList.ClassroomStudent)instance).StudentName = (string) Value;
        }
        private object get_99_Group_CreatedAt(object instance)
        {
            return ((ClassControl.Domain.Models.Classroom.Group)instance).CreatedAt;
        }
        private void set_99_Group_CreatedAt(object instance, object Value)
        {
            ((ClassControl.Domain.Models.Classroom.Group)instance).CreatedAt = (System.DateTime) Value;
        }
        private object get_100_Group_UpdatedAt(object instance)
        {
            return ((ClassControl.Domain.Models.Classroom.Group)instance).UpdatedAt;
        }
        private void set_100_Group_UpdatedAt(object instance, object Value)
        {
            ((ClassControl.Domain.Models.Classroom.Group)instance).UpdatedAt = (System.DateTime) Value;
        }
        private object get_101_ClassmatesControl_PagedStudents(object instance)
        {
            return ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).PagedStudents;
        }
        private void set_101_ClassmatesControl_PagedStudents(object instance, object Value)
        {
            ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).PagedStudents = (System.Collections.ObjectModel.ObservableCollection<ClassControl.UI.ViewModel.ClassroomStudentViewModel>) Value;
        }
        private object get_102_ClassmatesControl_CurrentPage(object instance)
        {
            return ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).CurrentPage;
        }
        private void set_102_ClassmatesControl_CurrentPage(object instance, object Value)
        {
            ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).CurrentPage = (int) Value;
        }
        private object get_103_ClassmatesControl_TotalPages(object instance)
        {
            return ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).TotalPages;
        }
        private void set_103_ClassmatesControl_TotalPages(object instance, object Value)
        {
            ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).TotalPages = (int) Value;
        }
        private object get_104_ClassmatesControl_PageIndicatorText(object instance)
        {
            return ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).PageIndicatorText;
        }
        private void set_104_ClassmatesControl_PageIndicatorText(object instance, object Value)
        {
            ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).PageIndicatorText = (string) Value;
        }
        private object get_105_ClassmatesControl_HasStudents(object instance)
        {
            return ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).HasStudents;
        }
        private void set_105_ClassmatesControl_HasStudents(object instance, object Value)
        {
            ((ClassControl.UI.View.ClassDetail.ClassmatesControl)instance).HasStudents = (bool) Value;
        }
        private object get_106_ClassDetail_ViewModel(object instance)
        {
            return ((ClassControl.UI.View.Student.ClassDetail)instance).ViewModel;
        }
        private object get_107_CommandBar_IsBackButtonVisible(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsBackButtonVisible;
        }
        private void set_107_CommandBar_IsBackButtonVisible(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsBackButtonVisible = (bool) Value;
        }
        private object get_108_CommandBar_IsOptionsButtonVisible(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsOptionsButtonVisible;
        }
        private void set_108_CommandBar_IsOptionsButtonVisible(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsOptionsButtonVisible = (bool) Value;
        }
        private object get_109_CommandBar_IsSubtitleVisible(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsSubtitleVisible;
        }
        private void set_109_CommandBar_IsSubtitleVisible(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).IsSubtitleVisible = (bool) Value;
        }
        private object get_110_CommandBar_CurrentItemsMaxWidth(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).CurrentItemsMaxWidth;
        }
        private object get_111_CommandBar_MoreOptionsOverflowItems(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsOverflowItems;
        }
        private object get_112_CommandBar_BackButtonCommand(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonCommand;
        }
        private void set_112_CommandBar_BackButtonCommand(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonCommand = (System.Windows.Input.ICommand) Value;
        }
        private object get_113_CommandBar_BackButtonCommandParameter(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonCommandParameter;
        }
        private void set_113_CommandBar_BackButtonCommandParameter(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonCommandParameter = Value;
        }
        private object get_114_CommandBar_MoreOptionsItems(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsItems;
        }
        private void set_114_CommandBar_MoreOptionsItems(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsItems = (System.Collections.ObjectModel.ObservableCollection<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>) Value;
        }
        private object get_115_CommandBar_BackButtonType(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonType;
        }
        private void set_115_CommandBar_BackButtonType(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).BackButtonType = (Samsung.OneUI.WinUI.Controls.CommandBarBackButtonType) Value;
        }
        private object get_116_CommandBar_MoreOptionsBadge(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsBadge;
        }
        private void set_116_CommandBar_MoreOptionsBadge(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsBadge = (Samsung.OneUI.WinUI.Controls.BadgeBase) Value;
        }
        private object get_117_CommandBar_MoreOptionsHorizontalOffset(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsHorizontalOffset;
        }
        private void set_117_CommandBar_MoreOptionsHorizontalOffset(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsHorizontalOffset = (double) Value;
        }
        private object get_118_CommandBar_MoreOptionsVerticalOffset(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsVerticalOffset;
        }
        private void set_118_CommandBar_MoreOptionsVerticalOffset(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsVerticalOffset = (double) Value;
        }
        private object get_119_CommandBar_MoreOptionsPlacement(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsPlacement;
        }
        private void set_119_CommandBar_MoreOptionsPlacement(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsPlacement = (Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode?) Value;
        }
        private object get_120_CommandBar_MoreOptionsToolTipContent(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsToolTipContent;
        }
        private void set_120_CommandBar_MoreOptionsToolTipContent(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).MoreOptionsToolTipContent = (string) Value;
        }
        private object get_121_CommandBar_SubtitleText(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).SubtitleText;
        }
        private void set_121_CommandBar_SubtitleText(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.CommandBar)instance).SubtitleText = (string) Value;
        }
        private object get_122_Responsiveness_IsFlexibleSpacing(object instance)
        {
            return Samsung.OneUI.WinUI.AttachedProperties.Responsiveness.GetIsFlexibleSpacing((Microsoft.UI.Xaml.UIElement)instance);
        }
        private void set_122_Responsiveness_IsFlexibleSpacing(object instance, object Value)
        {
            Samsung.OneUI.WinUI.AttachedProperties.Responsiveness.SetIsFlexibleSpacing((Microsoft.UI.Xaml.UIElement)instance, (System.Nullable<System.Boolean>) Value);
        }
        private object get_123_Responsiveness_FlexibleSpacingType(object instance)
        {
            return Samsung.OneUI.WinUI.AttachedProperties.Responsiveness.GetFlexibleSpacingType((Microsoft.UI.Xaml.UIElement)instance);
        }
        private void set_123_Responsiveness_FlexibleSpacingType(object instance, object Value)
        {
            Samsung.OneUI.WinUI.AttachedProperties.Responsiveness.SetFlexibleSpacingType((Microsoft.UI.Xaml.UIElement)instance, (Samsung.OneUI.WinUI.AttachedProperties.Enums.FlexibleSpacingType) Value);
        }
        private object get_124_FlatButton_Type(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.FlatButton)instance).Type;
        }
        private void set_124_FlatButton_Type(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.FlatButton)instance).Type = (Samsung.OneUI.WinUI.Controls.FlatButtonType) Value;
        }
        private object get_125_FlatButton_Size(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.FlatButton)instance).Size;
        }
        private void set_125_FlatButton_Size(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.FlatButton)instance).Size = (Samsung.OneUI.WinUI.Controls.FlatButtonSize) Value;
        }
        private object get_126_FlatButtonBase_TextTrimming(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).TextTrimming;
        }
        private void set_126_FlatButtonBase_TextTrimming(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).TextTrimming = (Microsoft.UI.Xaml.TextTrimming) Value;
        }
        private object get_127_FlatButtonBase_MaxTextLines(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).MaxTextLines;
        }
        private void set_127_FlatButtonBase_MaxTextLines(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).MaxTextLines = (int) Value;
        }
        private object get_128_FlatButtonBase_IsProgressEnabled(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).IsProgressEnabled;
        }
        private void set_128_FlatButtonBase_IsProgressEnabled(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.FlatButtonBase)instance).IsProgressEnabled = (bool) Value;
        }
        private object get_129_CanvasSwapChainPanel_SwapChain(object instance)
        {
            return ((Microsoft.Graphics.Canvas.UI.Xaml.CanvasSwapChainPanel)instance).SwapChain;
        }
        private void set_129_CanvasSwapChainPanel_SwapChain(object instance, object Value)
        {
            ((Microsoft.Graphics.Canvas.UI.Xaml.CanvasSwapChainPanel)instance).SwapChain = (Microsoft.Graphics.Canvas.CanvasSwapChain) Value;
        }
        private object get_130_AvatarControl_FullName(object instance)
        {
            return ((ClassControl.UI.View.Controls.AvatarControl)instance).FullName;
        }
        private void set_130_AvatarControl_FullName(object instance, object Value)
        {
            ((ClassControl.UI.View.Controls.AvatarControl)instance).FullName = (string) Value;
        }
        private object get_131_AvatarControl_AvatarSize(object instance)
        {
            return ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarSize;
        }
        private void set_131_AvatarControl_AvatarSize(object instance, object Value)
        {
            ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarSize = (double) Value;
        }
        private object get_132_AvatarControl_FontSize(object instance)
        {
            return ((ClassControl.UI.View.Controls.AvatarControl)instance).FontSize;
        }
        private void set_132_AvatarControl_FontSize(object instance, object Value)
        {
            ((ClassControl.UI.View.Controls.AvatarControl)instance).FontSize = (double) Value;
        }
        private object get_133_AvatarControl_AvatarCornerRadius(object instance)
        {
            return ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarCornerRadius;
        }
        private void set_133_AvatarControl_AvatarCornerRadius(object instance, object Value)
        {
            ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarCornerRadius = (Microsoft.UI.Xaml.CornerRadius) Value;
        }
        private object get_134_AvatarControl_AvatarImageSource(object instance)
        {
            return ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarImageSource;
        }
        private void set_134_AvatarControl_AvatarImageSource(object instance, object Value)
        {
            ((ClassControl.UI.View.Controls.AvatarControl)instance).AvatarImageSource = (Microsoft.UI.Xaml.Media.ImageSource) Value;
        }
        private object get_135_ClassCard_Room(object instance)
        {
            return ((ClassControl.UI.View.Student.Components.ClassCard)instance).Room;
        }
        private void set_135_ClassCard_Room(object instance, object Value)
        {
            ((ClassControl.UI.View.Student.Components.ClassCard)instance).Room = (ClassControl.Domain.Models.Classroom.Classroom) Value;
        }
        private object get_136_OverlayWindow_WindowHandle(object instance)
        {
            return ((ClassControl.UI.View.Home.Components.OverlayWindow)instance).WindowHandle;
        }
        private object get_137_OverlayWindow_AppWindow(object instance)
        {
            return ((ClassControl.UI.View.Home.Components.OverlayWindow)instance).AppWindow;
        }
        private object get_138_ItemsRepeater_ItemTemplate(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate;
        }
        private void set_138_ItemsRepeater_ItemTemplate(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate = Value;
        }
        private object get_139_ItemsRepeater_Layout(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout;
        }
        private void set_139_ItemsRepeater_Layout(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout = (Microsoft.UI.Xaml.Controls.Layout) Value;
        }
        private object get_140_ItemsRepeater_Background(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background;
        }
        private void set_140_ItemsRepeater_Background(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background = (Microsoft.UI.Xaml.Media.Brush) Value;
        }
        private object get_141_ItemsRepeater_HorizontalCacheLength(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength;
        }
        private void set_141_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength = (double) Value;
        }
        private object get_142_ItemsRepeater_ItemTransitionProvider(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider;
        }
        private void set_142_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider = (Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider) Value;
        }
        private object get_143_ItemsRepeater_ItemsSource(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource;
        }
        private void set_143_ItemsRepeater_ItemsSource(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource = Value;
        }
        private object get_144_ItemsRepeater_ItemsSourceView(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSourceView;
        }
        private object get_145_ItemsRepeater_VerticalCacheLength(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength;
        }
        private void set_145_ItemsRepeater_VerticalCacheLength(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength = (double) Value;
        }
        private object get_146_UniformGridLayout_MinItemWidth(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemWidth;
        }
        private void set_146_UniformGridLayout_MinItemWidth(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemWidth = (double) Value;
        }
        private object get_147_UniformGridLayout_MinItemHeight(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemHeight;
        }
        private void set_147_UniformGridLayout_MinItemHeight(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemHeight = (double) Value;
        }
        private object get_148_UniformGridLayout_MinRowSpacing(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinRowSpacing;
        }
        private void set_148_UniformGridLayout_MinRowSpacing(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinRowSpacing = (double) Value;
        }
        private object get_149_UniformGridLayout_MinColumnSpacing(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinColumnSpacing;
        }
        private void set_149_UniformGridLayout_MinColumnSpacing(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinColumnSpacing = (double) Value;
        }
        private object get_150_UniformGridLayout_ItemsStretch(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsStretch;
        }
        private void set_150_UniformGridLayout_ItemsStretch(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsStretch = (Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch) Value;
        }
        private object get_151_UniformGridLayout_Orientation(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).Orientation;
        }
        private void set_151_UniformGridLayout_Orientation(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).Orientation = (Microsoft.UI.Xaml.Controls.Orientation) Value;
        }
        private object get_152_UniformGridLayout_ItemsJustification(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsJustification;
        }
        private void set_152_UniformGridLayout_ItemsJustification(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsJustification = (Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification) Value;
        }
        private object get_153_UniformGridLayout_MaximumRowsOrColumns(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MaximumRowsOrColumns;
        }
        private void set_153_UniformGridLayout_MaximumRowsOrColumns(object instance, object Value)
        {
            ((Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MaximumRowsOrColumns = (int) Value;
        }
        private object get_154_Layout_IndexBasedLayoutOrientation(object instance)
        {
            return ((Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation;
        }
        private object get_155_WindowEx_WindowContent(object instance)
        {
            return ((WinUIEx.WindowEx)instance).WindowContent;
        }
        private void set_155_WindowEx_WindowContent(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).WindowContent = Value;
        }
        private object get_156_WindowEx_Title(object instance)
        {
            return ((WinUIEx.WindowEx)instance).Title;
        }
        private void set_156_WindowEx_Title(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).Title = (string) Value;
        }
        private object get_157_WindowEx_IsTitleBarVisible(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsTitleBarVisible;
        }
        private void set_157_WindowEx_IsTitleBarVisible(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsTitleBarVisible = (bool) Value;
        }
        private object get_158_WindowEx_MinWidth(object instance)
        {
            return ((WinUIEx.WindowEx)instance).MinWidth;
        }
        private void set_158_WindowEx_MinWidth(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).MinWidth = (double) Value;
        }
        private object get_159_WindowEx_MinHeight(object instance)
        {
            return ((WinUIEx.WindowEx)instance).MinHeight;
        }
        private void set_159_WindowEx_MinHeight(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).MinHeight = (double) Value;
        }
        private object get_160_WindowEx_AppWindow(object instance)
        {
            return ((WinUIEx.WindowEx)instance).AppWindow;
        }
        private object get_161_WindowEx_TaskBarIcon(object instance)
        {
            return ((WinUIEx.WindowEx)instance).TaskBarIcon;
        }
        private void set_161_WindowEx_TaskBarIcon(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).TaskBarIcon = (WinUIEx.Icon) Value;
        }
        private object get_162_WindowEx_PersistenceId(object instance)
        {
            return ((WinUIEx.WindowEx)instance).PersistenceId;
        }
        private void set_162_WindowEx_PersistenceId(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).PersistenceId = (string) Value;
        }
        private object get_163_WindowEx_IsMinimizable(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsMinimizable;
        }
        private void set_163_WindowEx_IsMinimizable(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsMinimizable = (bool) Value;
        }
        private object get_164_WindowEx_IsMaximizable(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsMaximizable;
        }
        private void set_164_WindowEx_IsMaximizable(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsMaximizable = (bool) Value;
        }
        private object get_165_WindowEx_IsResizable(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsResizable;
        }
        private void set_165_WindowEx_IsResizable(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsResizable = (bool) Value;
        }
        private object get_166_WindowEx_IsVisibleInTray(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsVisibleInTray;
        }
        private void set_166_WindowEx_IsVisibleInTray(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsVisibleInTray = (bool) Value;
        }
        private object get_167_WindowEx_WindowState(object instance)
        {
            return ((WinUIEx.WindowEx)instance).WindowState;
        }
        private void set_167_WindowEx_WindowState(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).WindowState = (WinUIEx.WindowState) Value;
        }
        private object get_168_WindowEx_IsShownInSwitchers(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsShownInSwitchers;
        }
        private void set_168_WindowEx_IsShownInSwitchers(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsShownInSwitchers = (bool) Value;
        }
        private object get_169_WindowEx_IsAlwaysOnTop(object instance)
        {
            return ((WinUIEx.WindowEx)instance).IsAlwaysOnTop;
        }
        private void set_169_WindowEx_IsAlwaysOnTop(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).IsAlwaysOnTop = (bool) Value;
        }
        private object get_170_WindowEx_Presenter(object instance)
        {
            return ((WinUIEx.WindowEx)instance).Presenter;
        }
        private object get_171_WindowEx_PresenterKind(object instance)
        {
            return ((WinUIEx.WindowEx)instance).PresenterKind;
        }
        private void set_171_WindowEx_PresenterKind(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).PresenterKind = (Microsoft.UI.Windowing.AppWindowPresenterKind) Value;
        }
        private object get_172_WindowEx_Width(object instance)
        {
            return ((WinUIEx.WindowEx)instance).Width;
        }
        private void set_172_WindowEx_Width(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).Width = (double) Value;
        }
        private object get_173_WindowEx_Height(object instance)
        {
            return ((WinUIEx.WindowEx)instance).Height;
        }
        private void set_173_WindowEx_Height(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).Height = (double) Value;
        }
        private object get_174_WindowEx_MaxWidth(object instance)
        {
            return ((WinUIEx.WindowEx)instance).MaxWidth;
        }
        private void set_174_WindowEx_MaxWidth(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).MaxWidth = (double) Value;
        }
        private object get_175_WindowEx_MaxHeight(object instance)
        {
            return ((WinUIEx.WindowEx)instance).MaxHeight;
        }
        private void set_175_WindowEx_MaxHeight(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).MaxHeight = (double) Value;
        }
        private object get_176_WindowEx_Backdrop(object instance)
        {
            return ((WinUIEx.WindowEx)instance).Backdrop;
        }
        private void set_176_WindowEx_Backdrop(object instance, object Value)
        {
            ((WinUIEx.WindowEx)instance).Backdrop = (WinUIEx.SystemBackdrop) Value;
        }
        private object get_177_Divider_Orientation(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.Divider)instance).Orientation;
        }
        private void set_177_Divider_Orientation(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.Divider)instance).Orientation = (Microsoft.UI.Xaml.Controls.Orientation) Value;
        }
        private object get_178_Divider_Type(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.Divider)instance).Type;
        }
        private void set_178_Divider_Type(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.Divider)instance).Type = (Samsung.OneUI.WinUI.Controls.DividerType) Value;
        }
        private object get_179_Divider_HeaderText(object instance)
        {
            return ((Samsung.OneUI.WinUI.Controls.Divider)instance).HeaderText;
        }
        private void set_179_Divider_HeaderText(object instance, object Value)
        {
            ((Samsung.OneUI.WinUI.Controls.Divider)instance).HeaderText = (string) Value;
        }
        private object get_180_NoticeItemControl_ClassroomIcon(object instance)
        {
            return ((ClassControl.UI.View.Student.Components.NoticeItemControl)instance).ClassroomIcon;
        }
    }
}
