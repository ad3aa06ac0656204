// Stand-in for Family Tree Maker's MyFamily.Shared formatting types: TempPerson and TempPersonName only name them.
namespace MyFamily.Shared
{
    public class FormatInfo
    {
    }
    public class PersonFormatInfo : FormatInfo
    {
    }
}
