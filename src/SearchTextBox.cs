using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.Themes {

    [TemplatePart(Name = ClearButtonPartName, Type = typeof(Button))]
    public class SearchTextBox : TextBox {

        #region Constants

        const string ClearButtonPartName = "PART_ClearButton";

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty IsClearVisibleProperty =
            DependencyProperty.Register(nameof(IsClearVisible), typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSearchNullClearVisibleProperty =
            DependencyProperty.Register(nameof(IsSearchNullClearVisible), typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(SearchTextBox));

        public static readonly DependencyProperty ClearCommandProperty =
            DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(SearchTextBox));

        #endregion

        #region Properties

        public bool IsClearVisible {
            get {
                return (bool) GetValue(IsClearVisibleProperty);
            }
            set {
                SetValue(IsClearVisibleProperty, value);
            }
        }

        public bool IsSearchNullClearVisible {
            get {
                return (bool) GetValue(IsSearchNullClearVisibleProperty);
            }
            set {
                SetValue(IsSearchNullClearVisibleProperty, value);
            }
        }

        public bool IsSearchNotNullVisible { get; set; }

        public ICommand Command {
            get {
                return (ICommand) GetValue(CommandProperty);
            }
            set {
                SetValue(CommandProperty, value);
            }
        }

        public ICommand ClearCommand {
            get {
                return (ICommand) GetValue(ClearCommandProperty);
            }
            set {
                SetValue(ClearCommandProperty, value);
            }
        }
        
        #endregion

        static SearchTextBox() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        /// <summary>
        /// The flags are read once per template application. With a ClearCommand set, the button is
        /// left to that command.
        /// </summary>
        public override void OnApplyTemplate() {
            if (IsClearVisible && ClearCommand == null) {
                if (Template.FindName(ClearButtonPartName, this) is Button btnClear) {
                    btnClear.Click += ClearBtn_Click;
                }
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Nothing happens when the box is already empty. Focus is cleared before clearing the
        /// text, and Command then runs with the empty Text so a search can reset its results.
        /// </summary>
        private void ClearBtn_Click(object sender, RoutedEventArgs e) {
            if (!string.IsNullOrEmpty(Text)) {
                Keyboard.ClearFocus();
                Clear();

                if(Command != null) {
                    Command.Execute(Text);
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            // Return gives up keyboard focus when the key is released.
            if(e.Key == Key.Return) {
                Keyboard.ClearFocus();
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// The flag is true only while IsSearchNotNullVisible is set and the text has
        /// non-whitespace characters. IsSearchNotNullVisible is a plain property without change
        /// notification.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e) {
            base.OnTextChanged(e);

            IsSearchNullClearVisible = false;
            if (IsSearchNotNullVisible && !string.IsNullOrWhiteSpace(Text)) {
                IsSearchNullClearVisible = true;
            }
        }
    }
}
