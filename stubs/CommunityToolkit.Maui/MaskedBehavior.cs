// Stand-in for CommunityToolkit.Maui written for this project (not the real package).
using System.Text;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>Formats the text of an InputView (Entry, Editor, ...) to a mask while the user types.</summary>
public class MaskedBehavior : Behavior<InputView>
{
    public static readonly BindableProperty MaskProperty =
        BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior), null,
            propertyChanged: (b, _, _) => ((MaskedBehavior)b).ApplyMask());

    public static readonly BindableProperty UnmaskedCharacterProperty =
        BindableProperty.Create(nameof(UnmaskedCharacter), typeof(char), typeof(MaskedBehavior), 'X',
            propertyChanged: (b, _, _) => ((MaskedBehavior)b).ApplyMask());

    InputView? view;
    bool updating;

    public string? Mask
    {
        get => (string?)GetValue(MaskProperty);
        set => SetValue(MaskProperty, value);
    }

    public char UnmaskedCharacter
    {
        get => (char)GetValue(UnmaskedCharacterProperty);
        set => SetValue(UnmaskedCharacterProperty, value);
    }

    protected override void OnAttachedTo(InputView bindable)
    {
        base.OnAttachedTo(bindable);
        view = bindable;
        bindable.TextChanged += OnTextChanged;
        ApplyMask();
    }

    protected override void OnDetachingFrom(InputView bindable)
    {
        bindable.TextChanged -= OnTextChanged;
        view = null;
        base.OnDetachingFrom(bindable);
    }

    void OnTextChanged(object? sender, TextChangedEventArgs e) => ApplyMask();

    void ApplyMask()
    {
        if (view is null || updating)
            return;

        var text = view.Text;
        var mask = Mask;
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(mask))
            return;

        var formatted = Format(text, mask, UnmaskedCharacter);
        if (formatted == text)
            return;

        updating = true;
        try
        {
            view.Text = formatted;
        }
        finally
        {
            updating = false;
        }
    }

    /// <summary>Lays the non-literal characters of <paramref name="text"/> into the placeholders of <paramref name="mask"/>.</summary>
    public static string Format(string text, string mask, char placeholder)
    {
        var literals = new HashSet<char>();
        foreach (var c in mask)
        {
            if (c != placeholder)
                literals.Add(c);
        }

        var input = new Queue<char>();
        foreach (var c in text)
        {
            if (!literals.Contains(c))
                input.Enqueue(c);
        }

        var result = new StringBuilder();
        var pendingLiterals = new StringBuilder();
        foreach (var m in mask)
        {
            if (input.Count == 0)
                break;

            if (m == placeholder)
            {
                result.Append(pendingLiterals).Append(input.Dequeue());
                pendingLiterals.Clear();
            }
            else
            {
                pendingLiterals.Append(m);
            }
        }

        return result.ToString();
    }
}
