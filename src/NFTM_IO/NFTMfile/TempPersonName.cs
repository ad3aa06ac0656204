/*
 * Holds a person's given name, family name and suffix, set once by a constructor and afterwards
 * only readable through get-only properties, plus a replaceable PersonFormatInfo formatter. Text
 * and the ToString overloads throw an Exception instead of producing a formatted name.
 */
using System;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;

public partial class TempPersonName : IPersonName
{
    private string familyName;
    private string givenName;
    private string nameSuffix;
    private PersonFormatInfo _formatter;

    public FormatInfo Formatter
    {
        get
        {
            return _formatter;
        }
        // Because of the cast, only a PersonFormatInfo or null is accepted; any other FormatInfo
        // type throws InvalidCastException.
        set
        {
            _formatter = (PersonFormatInfo)value;
        }
    }
    public TempPersonName()
    {
        this.familyName = "";
        this.givenName = "";
        this.nameSuffix = "";
        _formatter = new PersonFormatInfo();
    }
    /// <summary>
    /// The "" defaults are overwritten right after, so null arguments are stored as null and
    /// returned by the getters; only the parameterless constructor guarantees empty strings.
    /// </summary>
    public TempPersonName(string givenName, string familyName, string nameSuffix)
    {
        this.familyName = "";
        this.givenName = "";
        this.nameSuffix = "";
        _formatter = new PersonFormatInfo();
        this.givenName = givenName;
        this.familyName = familyName;
        this.nameSuffix = nameSuffix;
    }
    public string FamilyName
    {
        get
        {
            return familyName;
        }
    }
    public string GivenName
    {
        get
        {
            return givenName;
        }
    }
    public string NameSuffix
    {
        get
        {
            return nameSuffix;
        }
    }
    public string Text
    {
        get
        {
            throw new Exception("TempPersonName/Text/get is not implemented.");
        }
        set
        {
            throw new Exception("TempPersonName/Text/set is not implemented.");
        }
    }
    public string ToString(IFormatProvider formatProvider)
    {
        throw new Exception("TempPersonName/ToString1 is not implemented.");
    }
    public string ToString(string format)
    {
        throw new Exception("TempPersonName/ToString2 is not implemented.");
    }
    public string ToString(string format, IFormatProvider formatProvider)
    {
        throw new Exception("TempPersonName/ToString3 is not implemented.");
    }
}
