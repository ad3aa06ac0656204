/*
 * Gives a lightweight IPerson that carries only an external person ID, a PersonFormatInfo
 * formatter and a TempPersonName. The constructor fills all three, so a fresh instance returns no
 * null from ExternalID, Formatter or Name until a setter stores null. Those three properties are
 * the only members that hold or return state. Every other member, including ID and PID, throws an
 * Exception whose message names the class and member, so code holding a TempPerson through IPerson
 * can read only the name, the external ID and the formatter.
 */
using System;
using System.Collections.Generic;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;

public partial class TempPerson : IPerson
{
    /// <summary>
    /// Backing store for ExternalID; ID and PID do not read it, so ExternalID is the only way to
    /// get this value back.
    /// </summary>
    private PersonID _perID;
    /// <summary>
    /// Stored as the concrete PersonFormatInfo even though the Formatter property is typed as
    /// FormatInfo; the setter's cast enforces this.
    /// </summary>
    private PersonFormatInfo _formatter;
    /// <summary>
    /// Kept as the concrete TempPersonName, which is why the Name setter narrows its IPersonName
    /// argument.
    /// </summary>
    private TempPersonName name;

    public PersonID ExternalID
    {
        get
        {
            return _perID;
        }
        set
        {
            _perID = value;
        }
    }
    public FormatInfo Formatter
    {
        get
        {
            return _formatter;
        }
        // The cast accepts null and any PersonFormatInfo; any other FormatInfo instance throws
        // InvalidCastException before the assignment, leaving the previous formatter in place.
        set
        {
            _formatter = (PersonFormatInfo)value;
        }
    }
    public IChild AddChild(IRelationship relationship, IPerson child)
    {
        throw new Exception("TempPerson/AddChild1 is not implemented.");
    }
    public IChild AddChild(IPerson child)
    {
        throw new Exception("TempPerson/AddChild2 is not implemented.");
    }
    public IRelationship AddRelationship(string role, IPerson person)
    {
        throw new Exception("TempPerson/AddRelationship is not implemented.");
    }
    public IFact Birth
    {
        get
        {
            throw new Exception("TempPerson/Birth is not implemented.");
        }
    }
    public IFact Death
    {
        get
        {
            throw new Exception("TempPerson/Death is not implemented.");
        }
    }
    public IPerson Father
    {
        get
        {
            throw new Exception("TempPerson/Father is not implemented.");
        }
    }
    public bool FilterMatch(PersonFilterParameters parameters)
    {
        throw new Exception("TempPerson/FilterMatch is not implemented.");
    }
    public bool FilterMatchVital(PersonFilterParameters parameters)
    {
        throw new Exception("TempPerson/FilterMatchVital is not implemented.");
    }
    public IList<IChild> GetChildren()
    {
        throw new Exception("TempPerson/GetChildren1 is not implemented.");
    }
    public IList<IChild> GetChildren(IRelationship relationship)
    {
        throw new Exception("TempPerson/GetChildren2 is not implemented.");
    }
    public IList<IRelationship> GetParents()
    {
        throw new Exception("TempPerson/GetParents is not implemented.");
    }
    public IRelationship GetPreferredParents()
    {
        throw new Exception("TempPerson/GetPreferredParents is not implemented.");
    }
    public IRelationship GetPreferredRelationship()
    {
        throw new Exception("TempPerson/GetPreferredRelationship is not implemented.");
    }
    public IRelationship GetRelationship(RelationshipID id)
    {
        throw new Exception("TempPerson/GetRelationship is not implemented.");
    }
    public IList<IRelationship> GetRelationships(bool sort = false)
    {
        throw new Exception("TempPerson/GetRelationships is not implemented.");
    }
    public bool HasAttachments
    {
        get
        {
            throw new Exception("TempPerson/HasAttachments is not implemented.");
        }
    }
    public bool IsDead
    {
        get
        {
            throw new Exception("TempPerson/IsDead is not implemented.");
        }
    }
    public IFact Marriage
    {
        get
        {
            throw new Exception("TempPerson/Marriage is not implemented.");
        }
    }
    public IPerson Mother
    {
        get
        {
            throw new Exception("TempPerson/Mother is not implemented.");
        }
    }
    /// <summary>
    /// Returns the stored TempPersonName typed as IPersonName; on it, FamilyName, GivenName and
    /// NameSuffix return the stored strings, while Text and the ToString overloads throw.
    /// </summary>
    public IPersonName Name
    {
        get
        {
            return this.name;
        }
        // Only a TempPersonName or null can be stored; another IPersonName implementation fails
        // the cast with InvalidCastException before the field changes.
        set
        {
            this.name = (TempPersonName)value;
        }
    }
    /// <summary>
    /// Throws even though _perID is always set, so callers that need an identifier must read
    /// ExternalID instead.
    /// </summary>
    public PersonID PID
    {
        get
        {
            throw new Exception("TempPerson/PID is not implemented.");
        }
    }
    public IMedia Photo
    {
        get
        {
            throw new Exception("TempPerson/Photo/get is not implemented.");
        }
        set
        {
            throw new Exception("TempPerson/Photo/det is not implemented.");
        }
    }
    public void RemoveRelationship(IRelationship relationship)
    {
        throw new Exception("TempPerson/RemoveRelationship is not implemented.");
    }
    public void SetPreferredParents(IRelationship parents)
    {
        throw new Exception("TempPerson/SetPreferredParents is not implemented.");
    }
    public void SetPreferredRelationship(IRelationship relationship)
    {
        throw new Exception("TempPerson/SetPreferredRelationship is not implemented.");
    }
    public Sex Sex
    {
        get
        {
            throw new Exception("TempPerson/Sex/get is not implemented.");
        }
        set
        {
            throw new Exception("TempPerson/Sex/set is not implemented.");
        }
    }
    public IPerson Spouse
    {
        get
        {
            throw new Exception("TempPerson/Spouse/get is not implemented.");
        }
        set
        {
            throw new Exception("TempPerson/Spouse/set is not implemented.");
        }
    }
    /// <summary>
    /// Throws like PID; ExternalID is the only member that returns the stored PersonID.
    /// </summary>
    public PersonID ID
    {
        get
        {
            throw new Exception("TempPerson/ID is not implemented.");
        }
    }
    public FactManager Facts
    {
        get
        {
            throw new Exception("TempPerson/Facts is not implemented.");
        }
    }
    public bool Equals(IPerson other)
    {
        throw new Exception("TempPerson/Equals is not implemented.");
    }
    public string ToString(IFormatProvider formatProvider)
    {
        throw new Exception("TempPerson/ToString1 is not implemented.");
    }
    public string ToString(string format)
    {
        throw new Exception("TempPerson/ToString2 is not implemented.");
    }
    public string ToString(string format, IFormatProvider formatProvider)
    {
        throw new Exception("TempPerson/ToString3 is not implemented.");
    }
    public string GetAutoReferenceNumber()
    {
        throw new Exception("TempPerson/GetAutoReferenceNumber is not implemented.");
    }
    /// <summary>
    /// Creates a default PersonID, a default PersonFormatInfo and a TempPersonName from its
    /// parameterless constructor, whose three name parts are "", so GivenName and the other parts
    /// read as empty strings rather than null.
    /// </summary>
    public TempPerson()
    {
        this._perID = new PersonID();
        this._formatter = new PersonFormatInfo();
        this.name = new TempPersonName();
    }
}
