/*
 * Abstract dialog base that shows an HTML message in a scrolling label as the dialog body. The
 * constructor builds the label, wraps it in a scroll view and sets that as Body. Two bindable
 * properties push later changes into that label through static callbacks: one copies the text into
 * Html, the other parses an alignment name into a TextAlignment.
 */
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Dialogs;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
public abstract class DialogCatiMessageBase : DialogCatiBase
{
	private static readonly TextAlignment DefaultMessageHorizontalTextAlignmentValue = TextAlignment.Start;

	public DialogCatiMessageBase()
	{
		_message = new LabelHtmlSimple
					{
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Start,
						HorizontalTextAlignment = DefaultMessageHorizontalTextAlignmentValue,
						VerticalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap,
						Margin = new Thickness(0, 5, 0, 5)
					};
		// The right padding keeps 10 units between the text and the scroll bar, which is always
		// visible.
		var messageScrollView = new ScrollView() { Margin = new Thickness(10, 0, 10, 0), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start,
			VerticalScrollBarVisibility = ScrollBarVisibility.Always,
			Padding = new Thickness(0,0,10,0),
			Content = _message };
		Body = messageScrollView;
	}

	public static readonly string DefaultMessageHorizontalTextAlignment = DefaultMessageHorizontalTextAlignmentValue.ToString();
	/// <summary>
	/// The default is null, so the label's Html is only set once a value different from null is
	/// assigned.
	/// </summary>
	public static readonly BindableProperty MessageTextProperty = BindableProperty.Create("MessageText", typeof(string), typeof(DialogCatiMessageBase), null, propertyChanged: MessageTextChanged);
	public static readonly BindableProperty MessageHorizontalTextAlignmentProperty = BindableProperty.Create("MessageHorizontalTextAlignment", typeof(string), typeof(DialogCatiMessageBase), DefaultMessageHorizontalTextAlignment, propertyChanged: MessageHorizontalTextAlignmentChanged);

	public string MessageText
	{
		get => (string)GetValue(MessageTextProperty);
		set => SetValue(MessageTextProperty, value);
	}

	static void MessageTextChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((DialogCatiMessageBase)bindable)._message.Html = (string)newValue;
	}

	public LabelHtmlSimple MessageLabel => _message;

	LabelHtmlSimple _message;

	public string MessageHorizontalTextAlignment
	{
		get => (string)GetValue(MessageHorizontalTextAlignmentProperty);
		set => SetValue(MessageHorizontalTextAlignmentProperty, value);
	}

	static void MessageHorizontalTextAlignmentChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var dialog = (DialogCatiMessageBase)bindable;
		var typeConverter = new TextAlignmentConverter();
		// The string is parsed invariantly, so "Center" gives TextAlignment.Center, and the
		// default "Start" round-trips from the enum's ToString.
		dialog._message.HorizontalTextAlignment = (TextAlignment)typeConverter.ConvertFromInvariantString((string)newValue);
	}
}
}
