// Stand-in for Family Tree Maker's data classes (MyFamily.Shared.ReadWrite): what GedcomDataService reads from
// a GEDCOM file, behind the MyFamily.Shared.Interfaces types.
using System.Collections.Generic;
using System.Linq;
using MyFamily.Shared.Interfaces;

namespace MyFamily.Shared.ReadWrite
{
    public class PersonName : IPersonName
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string NameSuffix { get; set; }
        public override string ToString() { return (GivenName + " " + FamilyName + " " + NameSuffix).Trim(); }
    }

    public class Person : IPerson, INoteContainer, IMediaContainer
    {
        internal List<Relationship> m_parents = new List<Relationship>();   // FAMC families
        internal List<Relationship> m_families = new List<Relationship>();  // FAMS families

        public PersonID ID { get; set; }
        public PersonID PID { get; set; }
        public IPersonName Name { get; set; }
        public Sex Sex { get; set; }
        public IMedia Photo { get; set; }
        public FactManager Facts { get; } = new FactManager();
        public ItemList<INote> Notes { get; } = new ItemList<INote>();
        public ItemList<IMedia> Media { get; } = new ItemList<IMedia>();

        public IPerson Father { get { return m_parents.Count > 0 ? m_parents[0].Primary : null; } }
        public IPerson Mother { get { return m_parents.Count > 0 ? m_parents[0].Secondary : null; } }

        public IList<IChild> GetChildren()
        {
            return m_families.SelectMany(f => f.m_children).Select(c => (IChild)new Child { Person = c }).ToList();
        }
        public IRelationship GetPreferredRelationship() { return m_families.FirstOrDefault(); }
        public IList<IRelationship> GetRelationships(bool sort = false) { return m_families.ToList<IRelationship>(); }
        public override string ToString() { return Name.ToString(); }
    }

    public class Child : IChild
    {
        public IPerson Person { get; set; }
    }

    public class Relationship : IRelationship
    {
        internal List<IPerson> m_children = new List<IPerson>();

        public RelationshipID ID { get; set; }
        public RelationshipNature Nature { get; set; }
        public IPerson Primary { get; set; }
        public IPerson Secondary { get; set; }
        public FactManager Facts { get; } = new FactManager();
        public ItemList<ICitation> Citations { get; } = new ItemList<ICitation>();
        public ItemList<INote> Notes { get; } = new ItemList<INote>();
    }

    public class FactType : IFactType
    {
        string m_name;

        public FactType(int id, string name) { ID = (FactTypeID)id; m_name = name; }
        public FactTypeID ID { get; private set; }
        public override string ToString() { return m_name; }
    }

    public class Fact : IFact
    {
        public FactID ID { get; set; }
        public IFactType Type { get; set; }
        public IDate Date { get; set; }
        public IPlace Place { get; set; }
        public string Text { get; set; }
        public ItemList<ICitation> Citations { get; } = new ItemList<ICitation>();
        public ItemList<INote> Notes { get; } = new ItemList<INote>();
        public override string ToString() { return Type + " " + Text; }
    }

    public class Date : IDate
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public DateModifier Modifier { get; set; }
    }

    public class Place : IPlace
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class Note : INote
    {
        public int ID { get; set; }
        public string Text { get; set; }
    }

    public class Media : IMedia
    {
        public string Filename { get; set; }
    }

    public class Repository : IRepository
    {
        public int ID { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
    }

    public class MasterSource : IMasterSource
    {
        public int ID { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
        public string CallNumber { get; set; }
        public string PublisherName { get; set; }
        public string PublishDate { get; set; }
        public string PublisherLocation { get; set; }
        public IRepository Repository { get; set; }
    }

    public class Citation : ICitation
    {
        public SourceID ID { get; set; }
        public string CitationText { get; set; }
        public string Location { get; set; }
        public IMasterSource Master { get; set; }

        // author, title, publication facts and page, those that are given
        public override string ToString()
        {
            string[] parts = Master == null ? new[] { Location }
                : new[] { Master.Author, Master.Title, Master.PublisherName, Master.PublisherLocation, Master.PublishDate, Location };
            return string.Join(", ", parts.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
