/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    class CGenapiX
    {
        public CGenapiX()
        {
        }
    }
}
