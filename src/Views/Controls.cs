/*
 * Provides two one-way numeric converters that can be used directly as XAML markup extensions, and
 * a TextBox that recovers when taking keyboard focus throws. Each converter reads both the bound
 * value and the converter parameter as doubles. When base focus handling throws, SafeTextBox uses
 * reflection on framework members to redraw the caret.
 */
using System;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace PCCafeHostUI.Views
{
	public class AddValueConverter : MarkupExtension, IValueConverter
	{
		private static AddValueConverter _instance;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Subtracts twice the parameter and floors the result at zero: value 100 with
			// parameter 10 gives 80, while value 15 with parameter 10 gives 0.
			double valueD = System.Convert.ToDouble(value);
			double parameterD = System.Convert.ToDouble(parameter) * 2;

			if (valueD - parameterD > 0)
			{
				return valueD - parameterD;
			}
			else
			{
				return 0;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way bindings can use this converter.
			throw new NotImplementedException();
		}


		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Every XAML use shares one lazily created instance.
			return _instance ??
				   (_instance = new AddValueConverter());
		}
	}
	public class MultiplyValueConverter : MarkupExtension, IValueConverter
	{
		private static MultiplyValueConverter _instance;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double valueD = System.Convert.ToDouble(value);
			double parameterD = System.Convert.ToDouble(parameter);

			// A parameter of zero or below yields 0 instead of the product; value 200 with
			// parameter 0.5 gives 100.
			if (parameterD > 0)
			{
				return valueD * parameterD;
			}
			else
			{
				return 0;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}


		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return _instance ??
				   (_instance = new MultiplyValueConverter());
		}
	}

	class SafeTextBox : TextBox
	{
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			try
			{
				// A NullReferenceException here is swallowed and the caret is refreshed by hand,
				// so the box still takes focus.
				base.OnGotKeyboardFocus(e);
			}
			catch (NullReferenceException)
			{
				// Reads the non-public editor field of TextBoxBase, then that editor's selection,
				// and calls the two caret methods on the ITextSelection interface looked up by its
				// assembly-qualified name.
				object editor = typeof(System.Windows.Controls.Primitives.TextBoxBase).InvokeMember("_textEditor",
					 BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic,
					 null, this, null);
				object selection = editor.GetType().InvokeMember("_selection",
					BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic,
					null, editor, null);
				Type selectionType = Type.GetType(
					"System.Windows.Documents.ITextSelection, PresentationFramework, Version=3.0.0.0," + 
					" Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				selectionType.InvokeMember("RefreshCaret",
					BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
					null, selection, null);
				selectionType.InvokeMember("UpdateCaretAndHighlight",
					BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
					null, selection, null);
			}
		}
	}
}
