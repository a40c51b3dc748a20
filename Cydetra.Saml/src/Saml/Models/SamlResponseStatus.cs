/*
 * Holds a SAML status with a required code and an optional message and detail, and formats them as
 * one readable line.
 */
using System;
using System.Text;

namespace Cydetra.Saml.Models;

public class SamlResponseStatus
{
    public string Code { get; } 

    public string Message { get; set; } 
    
    public string Detail { get; set; }

    /// <summary>
    /// A whitespace-only code is rejected as well as null, both with ArgumentNullException.
    /// </summary>
    public SamlResponseStatus(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new ArgumentNullException(nameof(code));
        }

        Code = code;
    }

    /// <summary>
    /// Blank parts are dropped. Code "X" with Message "m" and a blank Detail gives "Code: 'X',
    /// Message: 'm'".
    /// </summary>
    public override string ToString()
    {
        var isMessageBlank = string.IsNullOrWhiteSpace(Message);
        var isDetailBlank = string.IsNullOrWhiteSpace(Detail);
        var str = new StringBuilder();
        
        str.Append($"Code: '{Code}'");
        
        if (!isMessageBlank)
        {
            str.Append($", Message: '{Message}'");
        }

        if (!isDetailBlank)
        {
            str.Append($", Detail: '{Detail}'");
        }
        
        return str.ToString();
    }
}
