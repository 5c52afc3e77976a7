/*
 * An exception type that carries only the message it is built with.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class LicenceException:Exception
{
    public LicenceException(string message):base(message)
    {        
    }
}
