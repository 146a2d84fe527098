/*
 * Gives a host one bindable show-item command and its argument. Both are stored in dependency
 * properties, so they can be supplied through bindings or styles. The CLR properties only read and
 * write those stored values.
 */
namespace FENLARIA.PL.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="SheetPopUpDialogControl.xaml"/>.
    /// </summary>
    public partial class SheetPopUpDialogControl : UserControl
    {
        public SheetPopUpDialogControl()
        {
            this.InitializeComponent();
        }

        public ICommand ShowItemCommand
        {
            get => (ICommand)this.GetValue(ShowItemCommandProperty);
            set => this.SetValue(ShowItemCommandProperty, value);
        }

        public object ShowItemCommandParameter
        {
            get => this.GetValue(ShowItemCommandParameterProperty);
            set => this.SetValue(ShowItemCommandParameterProperty, value);
        }

        /// <summary>
        /// No metadata is given, so both start as null until bound or set.
        /// </summary>
        public static readonly DependencyProperty ShowItemCommandProperty = DependencyProperty.Register(nameof(ShowItemCommand), typeof(ICommand), typeof(SheetPopUpDialogControl));
        public static readonly DependencyProperty ShowItemCommandParameterProperty = DependencyProperty.Register(nameof(ShowItemCommandParameter), typeof(object), typeof(SheetPopUpDialogControl));
    }
}
