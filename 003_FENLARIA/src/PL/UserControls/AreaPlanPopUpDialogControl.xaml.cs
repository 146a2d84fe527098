/*
 * Gives a host two bindable actions, one to show an item and one to edit it, each paired with an
 * argument. The four CLR properties are thin wrappers over dependency properties registered below.
 * That lets the host supply them through data bindings, styles or templates. Setting a CLR
 * property and binding its dependency property reach the same stored value.
 */
namespace FENLARIA.PL.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="AreaPlanPopUpDialogControl.xaml"/>.
    /// </summary>
    public partial class AreaPlanPopUpDialogControl : UserControl
    {
        public AreaPlanPopUpDialogControl()
        {
            this.InitializeComponent();
        }

        public ICommand ShowItemCommand
        {
            // The cast accepts null, so an unset command reads back as null rather than throwing.
            get => (ICommand)this.GetValue(ShowItemCommandProperty);
            set => this.SetValue(ShowItemCommandProperty, value);
        }

        public ICommand EditCommand
        {
            get => (ICommand)this.GetValue(EditCommandProperty);
            set => this.SetValue(EditCommandProperty, value);
        }

        public object ShowItemCommandParameter
        {
            get => this.GetValue(ShowItemCommandParameterProperty);
            set => this.SetValue(ShowItemCommandParameterProperty, value);
        }

        public object EditCommandParameter
        {
            get => this.GetValue(EditCommandParameterProperty);
            set => this.SetValue(EditCommandParameterProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so each of these four starts as null until a host binds or
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty ShowItemCommandProperty = DependencyProperty.Register(nameof(ShowItemCommand), typeof(ICommand), typeof(AreaPlanPopUpDialogControl));
        public static readonly DependencyProperty EditCommandProperty = DependencyProperty.Register(nameof(EditCommand), typeof(ICommand), typeof(AreaPlanPopUpDialogControl));
        public static readonly DependencyProperty ShowItemCommandParameterProperty = DependencyProperty.Register(nameof(ShowItemCommandParameter), typeof(object), typeof(AreaPlanPopUpDialogControl));
        public static readonly DependencyProperty EditCommandParameterProperty = DependencyProperty.Register(nameof(EditCommandParameter), typeof(object), typeof(AreaPlanPopUpDialogControl));
    }
}
