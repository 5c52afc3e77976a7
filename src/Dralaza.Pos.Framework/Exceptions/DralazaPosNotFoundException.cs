/*
 * An exception type that holds only the given message and no extra data.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class DralazaPosNotFoundException:Exception
{
    public DralazaPosNotFoundException(string message):base(message)
    {        
    }
}
