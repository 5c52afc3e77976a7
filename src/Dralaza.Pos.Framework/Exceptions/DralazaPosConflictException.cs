/*
 * An exception type that adds nothing beyond passing the message to Exception.
 */
namespace Dralaza.Pos.Framework.Exceptions;
public class DralazaPosConflictException : Exception
{
    public DralazaPosConflictException(string message)
        : base(message)
    {
    }
}
