// Stand-in for Family Tree Maker's FTM.Plugins.External entry point: opens a GEDCOM file instead of an FTM database.
using MyFamily.Shared.Interfaces;
using MyFamily.Shared.ReadWrite;

namespace FTM.Plugins.External
{
    public static class ExternalAccess
    {
        public static IDataService GetDataService(string fileName)
        {
            return new GedcomDataService(fileName);
        }
    }
}
