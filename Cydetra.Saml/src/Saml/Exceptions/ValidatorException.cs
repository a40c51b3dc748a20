namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A validator was given input it cannot validate.
/// </summary>
public class ValidatorException : Exception
{
    public ValidatorException()
    {
    }

    public ValidatorException(string message) : base(message)
    {
    }
}
