/*
 * A plain exception type that carries only the caller's message.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class DralazaGeneralException:Exception
{
    public DralazaGeneralException(string message):base(message)
    {        
    }
}
