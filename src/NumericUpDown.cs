using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MovieMaker.Themes {
    [TemplatePart(Name = TextBoxPartName, Type = typeof(TextBox))]
    [TemplatePart(Name = IncrementButtonPartName, Type = typeof(RepeatButton))]
    [TemplatePart(Name = DecrementButtonPartName, Type = typeof(RepeatButton))]

    public class NumericUpDown : RangeBase {

        #region Constants

        private const string TextBoxPartName = "PART_TextBox";
        private const string IncrementButtonPartName = "PART_IncrementRepeatButton";
        private const string DecrementButtonPartName = "PART_DecrementRepeatButton";

        #endregion

        #region Fields

        private bool _isSyncingTextAndValueProperties;
        private bool _internalValueSet;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty UpDownButtonVisibilityProperty = DependencyProperty.Register(
            nameof(UpDownButtonVisibility), typeof(Visibility), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Any allows signs, group separators, currency symbols, exponents and parentheses in typed
        /// text.
        /// </summary>
        public static readonly DependencyProperty ParsingNumberStyleProperty = DependencyProperty.Register(
            nameof(ParsingNumberStyle), typeof(NumberStyles), typeof(NumericUpDown), new PropertyMetadata(NumberStyles.Any));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is NumericUpDown numericUpDown) {
                var oldValue = (string)e.OldValue;
                var newValue = (string)e.NewValue;
                numericUpDown.OnTextChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// The new text is parsed into Value. If parsing fails, the previous text is written back,
        /// so Text never keeps unparsable input. Before initialization nothing is parsed; the
        /// Initialized handler then formats Text from Value instead.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue) {
            if (IsInitialized && !SyncTextAndValueProperties(true, Text)) {
                Text = oldValue;
            }
        }

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, FormatStringChanged));

        public static readonly DependencyProperty CultureInfoProperty =
            DependencyProperty.Register(nameof(CultureInfo), typeof(CultureInfo), typeof(NumericUpDown),
                new PropertyMetadata(CultureInfo.CurrentCulture, OnCultureInfoChanged));

        private static void FormatStringChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e) {
            if (d is NumericUpDown numericUpDown) {
                var oldValue = (string)e.OldValue;
                var newValue = (string)e.NewValue;
                numericUpDown.OnFormatStringChanged(oldValue, newValue);
            }
        }

        protected void OnFormatStringChanged(string oldValue, string newValue) {
            if (IsInitialized) {
                SyncTextAndValueProperties(false, null);
            }
        }

        private static void OnCultureInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is NumericUpDown numericUpDown) {
                var oldValue = (CultureInfo)e.OldValue;
                var newValue = (CultureInfo)e.NewValue;
                numericUpDown.OnCultureInfoChanged(oldValue, newValue);
            }
        }

        protected virtual void OnCultureInfoChanged(CultureInfo oldValue, CultureInfo newValue) {
            if (IsInitialized) {
                SyncTextAndValueProperties(false, null);
            }

        }

        /// <summary>
        /// This is the step per button click; the repeat buttons keep stepping while held.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register(nameof(Increment), typeof(double), typeof(NumericUpDown), new PropertyMetadata(0.1));

        /// <summary>
        /// This shares TextBoxBase's property and metadata, so the template can pass it straight to
        /// its TextBox.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = TextBoxBase.IsReadOnlyProperty.AddOwner(typeof(NumericUpDown));

        #endregion

        #region Properties

        public Visibility UpDownButtonVisibility {
            get {
                return (Visibility) GetValue(UpDownButtonVisibilityProperty);
            }
            set {
                SetValue(UpDownButtonVisibilityProperty, value);
            }
        }

        public NumberStyles ParsingNumberStyle {
            get {
                return (NumberStyles) GetValue(ParsingNumberStyleProperty);
            }
            set {
                SetValue(ParsingNumberStyleProperty, value);
            }
        }

        public string Text {
            get {
                return (string) GetValue(TextProperty);
            }
            set {
                SetValue(TextProperty, value);
            }
        }

        public string FormatString {
            get {
                return (string) GetValue(FormatStringProperty);
            }
            set {
                SetValue(FormatStringProperty, value);
            }
        }

        public CultureInfo CultureInfo {
            get {
                return (CultureInfo) GetValue(CultureInfoProperty);
            }
            set {
                SetValue(CultureInfoProperty, value);
            }
        }

        public double Increment {
            get {
                return (double) GetValue(IncrementProperty);
            }
            set {
                SetValue(IncrementProperty, value);
            }
        }

        public bool IsReadOnly {
            get {
                return (bool) GetValue(IsReadOnlyProperty);
            }
            set {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        #endregion

        private TextBox ValueTextBox { get; set; }

        private RepeatButton IncrementButton { get; set; }

        private RepeatButton DecrementButton { get; set; }

        static NumericUpDown() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NumericUpDown),
                new FrameworkPropertyMetadata(typeof (NumericUpDown)));

        }

        /// <summary>
        /// Initialized fires after the XAML attributes are applied. This makes the first sync run
        /// once FormatString and CultureInfo hold their final values; earlier property callbacks
        /// skip syncing through their IsInitialized checks.
        /// </summary>
        public NumericUpDown() {
            Initialized += (sender, e) => {
                if (!_internalValueSet && IsInitialized) {
                    SyncTextAndValueProperties(false, null, true);
                }
            };
        }


        /// <summary>
        /// Handlers are removed from the previous template parts first, so applying a new template
        /// does not leave duplicate subscriptions. Any part may be missing; that feature is then
        /// just not wired.
        /// </summary>
        public override void OnApplyTemplate() {
            if (ValueTextBox != null) { ValueTextBox.PreviewKeyDown -= ValueTextBox_PreviewKeyDown; }
            if (IncrementButton != null) { IncrementButton.Click -= IncrementButton_Click; }
            if (DecrementButton != null) { DecrementButton.Click -= DecrementButton_Click; }

            ValueTextBox = Template.FindName(TextBoxPartName, this) as TextBox;
            IncrementButton = Template.FindName(IncrementButtonPartName, this) as RepeatButton;
            DecrementButton = Template.FindName(DecrementButtonPartName, this) as RepeatButton;

            if (ValueTextBox != null) { ValueTextBox.PreviewKeyDown += ValueTextBox_PreviewKeyDown; }
            if (IncrementButton != null) { IncrementButton.Click += IncrementButton_Click; }
            if (DecrementButton != null) { DecrementButton.Click += DecrementButton_Click; }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Keeps the decimal separator of the current culture from being deleted with Back or Delete;
        /// the caret is moved past it instead.
        /// </summary>
        /// <param name="sender">Sender is ValueTextBox</param>
        /// <param name="e">Event arguments</param>
        void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (sender is TextBox textBox) {
                var info = NumberFormatInfo.GetInstance(CultureInfo);
                var indexOfPoint = textBox.Text.IndexOf(info.NumberDecimalSeparator);
                var selectionIncludesSeparator = textBox.SelectedText.Contains(info.NumberDecimalSeparator);

                if(e.Key == Key.Back) {
                    // The caret steps left over the separator, so Back only moves past it. With
                    // "12.5" and the caret at 3, the caret moves to 2. The separator comes from
                    // the control's CultureInfo.
                    e.Handled = selectionIncludesSeparator || (indexOfPoint == (textBox.SelectionStart - 1) && string.IsNullOrWhiteSpace(textBox.SelectedText));
                    if(e.Handled && textBox.SelectionStart > 0) {
                        textBox.SelectionStart -= 1;
                    }                    
                }
                else if(e.Key == Key.Delete) {
                    // Delete mirrors Back: the caret steps right over the separator instead of
                    // removing it.
                    e.Handled = selectionIncludesSeparator || (indexOfPoint == textBox.SelectionStart && string.IsNullOrWhiteSpace(textBox.SelectedText));
                    if(e.Handled) {
                        textBox.SelectionStart += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Changes from the buttons, bindings or code force Text to be rewritten, even when empty.
        /// Changes made while applying typed text are skipped.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue) {
            base.OnValueChanged(oldValue, newValue);
            if (!_internalValueSet && IsInitialized) {
                SyncTextAndValueProperties(false, null, true);
            }
        }


        private void DecrementButton_Click(object sender, RoutedEventArgs e) {
            OnDecrement();
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e) {
            OnIncrement();
        }

        /// <summary>
        /// Value 9.95 with Increment 0.1 and Maximum 10 clamps to 10.
        /// </summary>
        private void OnIncrement() {
            var result = Value + Increment;

            Value = Clamp(result, Minimum, Maximum);
        }

        private void OnDecrement() {
            var result = Value - Increment;

            Value = Clamp(result, Minimum, Maximum);
        }

        private bool SyncTextAndValueProperties(bool updateValueFromText, string text) {
            return SyncTextAndValueProperties(updateValueFromText, text, false);
        }

        /// <summary>
        /// Reentrancy guard: setting Value or Text below raises their change callbacks, which call
        /// back into this method. While the flag is set those nested calls return true at once, so
        /// Text and Value never update each other in a loop. The result is false only when text was
        /// given and could not be parsed.
        /// </summary>
        private bool SyncTextAndValueProperties(bool updateValueFromText, string text, bool forceTextUpdate) {
            if (_isSyncingTextAndValueProperties) {
                return true;
            }

            _isSyncingTextAndValueProperties = true;
            bool parseSucceeded = true;

            try {
                // If the user has input something, try to update the Value from that input. If parsing fails, mark this
                // fact so that the new Text value an be rejected.        
                if (updateValueFromText) {
                    if (!string.IsNullOrEmpty(text)) {
                        try {
                            var value = ConvertTextToValue(text);
                            if (!Equals(value, Value)) {
                                SetValueInternal(value);
                            }
                        }
                        catch {
                            parseSucceeded = false;
                        }
                    }
                }

                // If either the Value has changed or we have been explicitly asked to write-back the Value property 
                // into the Text property (coercion scenario, etc.).
                if (forceTextUpdate == false && string.IsNullOrEmpty(Text)) { return parseSucceeded; }

                var textStr = ConvertValueToText();

                if (!Equals(Text, textStr)) {
                    Text = textStr;
                }
            }
            finally {
                _isSyncingTextAndValueProperties = false;
            }
            return parseSucceeded;
        }

        /// <summary>
        /// While the flag is set, OnValueChanged does not write the formatted Value back into Text,
        /// so the text the user is typing is not replaced mid-edit. The finally clears the flag
        /// even if setting Value throws.
        /// </summary>
        private void SetValueInternal(double value) {

            _internalValueSet = true;

            try {
                Value = value;
            }
            finally {
                _internalValueSet = false;
            }
        }

        /// <summary>
        /// A FormatString containing "{0" is used as a composite format; anything else is a numeric
        /// format. With a culture using '.', Value 1.5 gives "1.50" for "F2" and "1.5 s" for
        /// "{0:F1} s". An empty format gives the default double text.
        /// </summary>
        private string ConvertValueToText() {
            return FormatString.Contains("{0")
                ? string.Format(CultureInfo, FormatString, Value)
                : Value.ToString(FormatString, CultureInfo);
        }

        /// <summary>
        /// Text equal to the displayed value returns Value unchanged, so full precision is kept.
        /// For example, Value 1.234 shown as "1.23" stays 1.234. Text failing IsNumeric also keeps
        /// Value. A parsed result is clamped to Minimum..Maximum.
        /// </summary>
        private double ConvertTextToValue(string text) {
            const double result = 0.0;

            if (string.IsNullOrEmpty(text)) {
                return result;
            }

            var currentValueText = ConvertValueToText();

            if (Equals(currentValueText, text) || !IsNumeric(text, CultureInfo)) {
                return Value;
            }

            var numericResult = ConvertTextToValueCore(currentValueText, text);

            return Clamp(numericResult, Minimum, Maximum);
        }

        private double ConvertTextToValueCore(string currentValueText, string text) {
            double val;
            // With a percent format, "50 %" parses as 0.5: the percent symbol is removed and the
            // number is divided by 100.
            if (IsPercent(FormatString)) {
                val = decimal.ToDouble(ParsePercent(text, CultureInfo));
            }
            else {
                double doubleVal;

                // First, check if the text is a valid number
                if (!double.TryParse(text, ParsingNumberStyle, CultureInfo, out doubleVal)) {
                    // If the text isn't a valid number, mark this fact so that potentially we still try to strip 
                    // non-decimal characters away from the value. e.g. "Value is 123" --> "123".
                    var isNotValid = true;

                    // Get double value from the current state,
                    // On some cases, the text value may be wrong, such as:
                    //  current state: the engineer is inputting a string "0.1234", state is "0.1"
                    //  if we don't use text stored in value, we can't get a double value from this text, 
                    //  then this method will fail the input 
                    double currentDoubleVal;
                    // Reached only when the displayed text does not parse either, as with a
                    // composite format that adds words. The input is accepted only if it contains
                    // every non-digit character of the displayed text. All non-digit characters but
                    // the decimal separator and the negative sign are then stripped before a second
                    // parse, so "-2.5 s" still reads as -2.5.
                    if (!double.TryParse(currentValueText, ParsingNumberStyle, CultureInfo, out currentDoubleVal)) {
                        var currentNonDigits = from c in currentValueText where !char.IsDigit(c) select c;
                        var inputNonDigits = from c in text where !char.IsDigit(c) select c;

                        if (currentNonDigits.Except(inputNonDigits).ToList().Count == 0) {
                            var info = NumberFormatInfo.GetInstance(CultureInfo);
                            foreach (var c in inputNonDigits.Except(info.NumberDecimalSeparator + info.NegativeSign)) {
                                text = text.Replace(c.ToString(), string.Empty);
                            }

                            // If this did the trick, the input is valid and we can proceed
                            if (double.TryParse(text, ParsingNumberStyle, CultureInfo, out doubleVal)) {
                                isNotValid = false;
                            }
                        }
                    }

                    // This is caught in SyncTextAndValueProperties and turns into a rejected edit.
                    if (isNotValid) {
                        throw new InvalidDataException("Input string was not in a correct format.");
                    }
                }

                val = doubleVal;
            }
            return val;
        }

        /// <summary>
        /// The minimum is checked first, so if min exceeds max the result is min.
        /// </summary>
        public double Clamp(double val, double min, double max) {
            if (val < min) {
                return min;
            }
            else if (val > max) {
                return max;
            }
            else {
                return val;
            }
        }

        /// <summary>
        /// A 'P' anywhere in the format means percent, unless quotes appear on both sides of it, as
        /// in a literal 'P'.
        /// </summary>
        private bool IsPercent(string stringToTest) {
            var index = stringToTest.IndexOf("P", StringComparison.Ordinal);
            if (index >= 0) {
                return !(stringToTest.Substring(0, index).Contains("'") && stringToTest.Substring(index, stringToTest.Length - index).Contains("'"));
            }
            return false;
        }

        private decimal ParsePercent(string text, IFormatProvider cultureInfo) {
            var info = NumberFormatInfo.GetInstance(cultureInfo);
            text = text.Replace(info.PercentSymbol, null);
            return decimal.Parse(text, NumberStyles.Any, info) / 100m;
        }

        /// <summary>
        /// Text without the decimal separator counts as numeric only if it does not start with '0'.
        /// "0.5" and "12" pass; "05" does not, and Value is left as it was.
        /// </summary>
        private bool IsNumeric(string text, IFormatProvider cultureInfo) {
            var info = NumberFormatInfo.GetInstance(cultureInfo);

            return text.IndexOf(info.NumberDecimalSeparator) >= 0 || text.First() != '0';
        }
    }
}
