using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MovieMaker.Themes {

    /// <summary>
    /// Attached behaviours for TextBox; each flag ignores other element types. SuffixText has no
    /// callback and is only stored for templates to read.
    /// </summary>
    public static class TextBoxAssist {

        #region SuffixTextProperty

        /// <summary>
        /// Gets suffix text.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <returns>Suffix text</returns>
        public static string GetSuffixText(DependencyObject obj) {
            return (string) obj.GetValue(SuffixTextProperty);
        }

        /// <summary>
        /// Sets suffix text.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <param name="value">Suffix text</param>
        public static void SetSuffixText(DependencyObject obj, string value) {
            obj.SetValue(SuffixTextProperty, value);
        }

        /// <summary>
        /// Denotes the suffix text.
        /// </summary>
        public static readonly DependencyProperty SuffixTextProperty =
            DependencyProperty.RegisterAttached("SuffixText", typeof(string), typeof(TextBoxAssist), new PropertyMetadata(null));

        #endregion //SuffixTextProperty

        #region Select on Focus

        /// <summary>
        /// Gets select on focus state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <returns>Select on focus state.</returns>
        public static bool GetSelectOnFocus(DependencyObject obj) {
            return (bool) obj.GetValue(SelectOnFocusProperty);
        }

        /// <summary>
        /// Sets select on focus state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <param name="value">Select on focus state.</param>
        public static void SetSelectOnFocus(DependencyObject obj, bool value) {
            obj.SetValue(SelectOnFocusProperty, value);
        }

        /// <summary>
        /// Denotes the select on focus state.
        /// </summary>
        public static readonly DependencyProperty SelectOnFocusProperty =
            DependencyProperty.RegisterAttached("SelectOnFocus", typeof(bool), typeof(TextBoxAssist), new PropertyMetadata(false, SelectOnFocusPropertyChanged));

        /// <summary>
        /// Only TextBox is affected. The callback runs only on an actual change, so handlers are
        /// never attached twice by setting true again.
        /// </summary>
        private static void SelectOnFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is TextBox obj) {
                //true hookup, false unhook
                if (e.NewValue as bool? == true) {
                    obj.GotKeyboardFocus += TextBox_GotKeyboardFocus;
                    obj.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                }
                else {
                    obj.GotKeyboardFocus -= TextBox_GotKeyboardFocus;
                    obj.PreviewMouseLeftButtonDown -= TextBox_PreviewMouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// A click on an unfocused text box only focuses it; marking the event handled keeps the
        /// mouse-down from placing the caret and undoing SelectAll. Once focused, clicks behave
        /// normally. The original source is an inner template element, so the tree is walked up to
        /// its TextBox.
        /// </summary>
        private static void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var dependencyObject = GetParentFromVisualTree(e.OriginalSource);

            if (dependencyObject == null) {
                return;
            }

            var textBox = (TextBox) dependencyObject;
            if (!textBox.IsKeyboardFocusWithin) {
                textBox.Focus();
                e.Handled = true;
            }
        }

        private static void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (e.OriginalSource is TextBox textBox) {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Returns null when the source is not a UIElement or has no TextBox ancestor.
        /// </summary>
        private static DependencyObject GetParentFromVisualTree(object source) {
            DependencyObject parent = source as UIElement;
            while (parent != null && !(parent is TextBox)) {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        #endregion

        #region IsNumeric

        /// <summary>
        /// Gets is Number state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <returns>Is Number state.</returns>
        public static bool GetIsNumeric(DependencyObject obj) {
            return (bool) obj.GetValue(IsNumericProperty);
        }

        /// <summary>
        /// Sets is Number state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <param name="value">Is Number state.</param>
        public static void SetIsNumeric(DependencyObject obj, bool value) {
            obj.SetValue(IsNumericProperty, value);
        }

        /// <summary>
        /// Denotes the Is Number state.
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxAssist), new PropertyMetadata(false, IsNumericPropertyChanged));

        private static void IsNumericPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

            if (!(d is TextBox obj)) {
                return;
            }

            //true hookup, false unhook
            if (e.NewValue as bool? == true) {
                obj.PreviewTextInput += TextBox_PreviewTextInput;
                //PreviewKeyDown to forbidden blank input
                obj.PreviewKeyDown += TextBox_PreviewKeyDown;
                //forbid pasting text into the textbox
                DataObject.AddPastingHandler(obj, TextBox_Pasting);
            }
            else {
                obj.PreviewTextInput -= TextBox_PreviewTextInput;
                obj.PreviewKeyDown -= TextBox_PreviewKeyDown;
                DataObject.RemovePastingHandler(obj, TextBox_Pasting);
            }
        }

        /// <summary>
        /// The separator is '.', the only one the text filter lets in, whatever the culture. A
        /// second separator is refused, and the character after the existing one is selected
        /// instead.
        /// </summary>
        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (!(sender is TextBox textBox)) {
                return;
            }
            //handle key input
            var indexOfPoint = textBox.Text.IndexOf('.');//char "."
            if (e.Key == Key.Decimal || e.Key == Key.OemPeriod) {
                //forbidden input duplicate "."
                e.Handled = indexOfPoint > -1;
                if (e.Handled) {
                    textBox.SelectionStart = indexOfPoint + 1;
                    textBox.SelectionLength = 1;
                }
            }
            else {
                // Space is refused on key down rather than in the text filter.
                e.Handled = e.Key == Key.Space;
            }//forbidden space input
        }

        /// <summary>
        /// Every paste is cancelled, so clipboard text cannot get past the per-keystroke filter.
        /// </summary>
        private static void TextBox_Pasting(object sender, DataObjectPastingEventArgs e) {
            e.CancelCommand();
        }

        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if (!(sender is TextBox obj)) {
                return;
            }

            // Each typed chunk may hold only digits, '.' and '-'. How many of each appear, and
            // where, is not checked here.
            var exp = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = exp.IsMatch(e.Text);
            obj.Text = obj.Text.Trim();
        }

        #endregion


        #region EnterToSubmit

        /// <summary>
        /// Gets enter to submit state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <returns>Enter to submit state.</returns>
        public static bool GetEnterToSubmit(DependencyObject obj) {
            return (bool) obj.GetValue(EnterToSubmitProperty);
        }

        /// <summary>
        /// Sets enter to submit state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <param name="value">Enter to submit state.</param>
        public static void SetEnterToSubmit(DependencyObject obj, bool value) {
            obj.SetValue(EnterToSubmitProperty, value);
        }

        /// <summary>
        /// Denotes the enter to submit state.
        /// </summary>
        public static readonly DependencyProperty EnterToSubmitProperty =
            DependencyProperty.RegisterAttached("EnterToSubmit", typeof(bool), typeof(TextBoxAssist), new PropertyMetadata(false, EnterToSubmitPropertyChanged));

        private static void EnterToSubmitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

            if (!(d is TextBox obj)) {
                return;
            }

            //true hookup, false unhook
            if (e.NewValue as bool? == true) {
                obj.KeyDown += TextBox_KeyDown;
            }
            else {
                obj.KeyDown -= TextBox_KeyDown;
            }
        }

        /// <summary>
        /// Moving focus away lets a Text binding with the default LostFocus trigger push its value.
        /// Focus goes to the next element in tab order.
        /// </summary>
        private static void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                //Enter key pressed, MoveFocus
                ((TextBox) sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        #endregion

        #region IsLostKeyboardFocusUpdateSource

        /// <summary>
        /// Gets IsLostKeyboardFocusUpdateSource state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <returns>IsLostKeyboardFocusUpdateSource state.</returns>
        public static bool GetIsLostKeyboardFocusUpdateSource(DependencyObject obj) {
            return (bool) obj.GetValue(IsLostKeyboardFocusUpdateSourceProperty);
        }

        /// <summary>
        /// Sets IsLostKeyboardFocusUpdateSource state.
        /// </summary>
        /// <param name="obj">DependencyOBject</param>
        /// <param name="value">IsLostKeyboardFocusUpdateSource state.</param>
        public static void SetIsLostKeyboardFocusUpdateSource(DependencyObject obj, bool value) {
            obj.SetValue(IsLostKeyboardFocusUpdateSourceProperty, value);
        }

        /// <summary>
        /// Denotes the IsLostKeyboardFocusUpdateSource state.
        /// </summary>
        public static readonly DependencyProperty IsLostKeyboardFocusUpdateSourceProperty =
            DependencyProperty.RegisterAttached("IsLostKeyboardFocusUpdateSource", typeof(bool), typeof(TextBoxAssist), new PropertyMetadata(false, IsLostKeyboardFocusUpdateSourcePropertyChanged));

        private static void IsLostKeyboardFocusUpdateSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

            if (!(d is TextBox obj)) {
                return;
            }

            //true hookup, false unhook
            if (e.NewValue as bool? == true) {
                obj.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            }
            else {
                obj.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            }
        }

        /// <summary>
        /// Pushes the Text binding whenever keyboard focus leaves, including moves where logical
        /// focus stays and the LostFocus trigger would not fire. Does nothing without a binding.
        /// </summary>
        private static void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (!(sender is TextBox obj)) {
                return;
            }

            var binding = obj.GetBindingExpression(TextBox.TextProperty);
            binding?.UpdateSource();
        }

        #endregion

    }
}
