/*
 * Errors are held in a string-keyed dictionary, and no message is passed, so Message keeps the
 * base default.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class DralazaPosValidationException: Exception
{
    public Dictionary<string,string> Errors { get; set; }
    public DralazaPosValidationException(Dictionary<string, string> errors)
    {
        this.Errors= errors;
    }
}
