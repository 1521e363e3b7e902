/*
 * An empty class with no fields, methods or other members.
 */
namespace DorbeTix.Helpers
{
    class Default
    {

    }
}
