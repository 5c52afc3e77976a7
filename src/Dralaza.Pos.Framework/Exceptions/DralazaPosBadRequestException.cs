/*
 * An exception type that hands its message straight to the base Exception.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class DralazaPosBadRequestException:Exception
{
    public DralazaPosBadRequestException(string message):base(message)
    {        
    }
}
