// Stand-in for the audit library's description text: a composite-format template, so literal braces come doubled.
namespace CYDETRA.Audit;

/// <summary>
/// A composite-format template (literal braces doubled); <see cref="ToString"/> gives the formatted text.
/// </summary>
public class FormattedString
{
    public FormattedString(string format)
    {
        this.Format = format ?? throw new ArgumentNullException(nameof(format));
    }

    public string Format { get; }

    public static implicit operator FormattedString(string format) => new FormattedString(format);

    public override string ToString() => string.Format(this.Format, Array.Empty<object>());
}
