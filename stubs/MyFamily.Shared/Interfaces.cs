// Stand-in for Family Tree Maker's data API (MyFamily.Shared.Interfaces), which can't be had here.
// Only the types and members the plug-in calls; MyFamily.Shared.ReadWrite fills them from a GEDCOM file.
using System;
using System.Collections.Generic;

namespace MyFamily.Shared.Interfaces
{
    public enum PersonID { }
    public enum FactID { }
    public enum FactTypeID { }
    public enum RelationshipID { }
    public enum SourceID { }
    public enum Sex { unknown, male, female }
    public enum RelationshipNature { Spouse, Partner }
    public enum DateModifier { none, ABT, BEF, AFT, CAL, EST }

    public class PersonFilterParameters
    {
    }

    public class ItemList<T>
    {
        internal List<T> m_items = new List<T>();

        public int Count { get { return m_items.Count; } }
        public IList<T> GetAll() { return m_items; }
    }

    public class FactManager : ItemList<IFact>
    {
        public IList<IFact> GetPreferred()
        {
            List<IFact> first = new List<IFact>();
            foreach (IFact f in m_items)
                if (!first.Exists(p => p.Type == f.Type))
                    first.Add(f);
            return first;
        }
        public IFact Get(FactID id) { return m_items.Find(f => f.ID == id); }
    }

    public class PersonList : ItemList<IPerson>
    {
        public IPerson Get(PersonID id) { return m_items.Find(p => p.ID == id); }
        public IList<IPerson> FindAll(Predicate<IPerson> match) { return m_items.FindAll(match); }
    }

    public interface IDataService : IDisposable
    {
        string FileName { get; }
        PersonList People { get; }
    }

    public interface IPersonName
    {
        string GivenName { get; }
        string FamilyName { get; }
        string NameSuffix { get; }
    }

    public interface IPerson
    {
        PersonID ID { get; }
        PersonID PID { get; }
        IPersonName Name { get; set; }
        Sex Sex { get; }
        IPerson Father { get; }
        IPerson Mother { get; }
        IMedia Photo { get; }
        FactManager Facts { get; }
        IList<IChild> GetChildren();
        IRelationship GetPreferredRelationship();
        IList<IRelationship> GetRelationships(bool sort = false);
    }

    public interface IChild
    {
        IPerson Person { get; }
    }

    public interface ICitationContainer
    {
        ItemList<ICitation> Citations { get; }
    }

    public interface INoteContainer
    {
        ItemList<INote> Notes { get; }
    }

    public interface IMediaContainer
    {
        ItemList<IMedia> Media { get; }
    }

    public interface INote
    {
        int ID { get; }
        string Text { get; }
    }

    public interface IMedia
    {
        string Filename { get; }
    }

    public interface IFactType
    {
        FactTypeID ID { get; }
    }

    public interface IDate
    {
        int Day { get; }
        int Month { get; }
        int Year { get; }
        DateModifier Modifier { get; }
    }

    public interface IPlace
    {
        int ID { get; }
        string Name { get; }
    }

    public interface IFact : ICitationContainer, INoteContainer
    {
        FactID ID { get; }
        IFactType Type { get; }
        IDate Date { get; }
        IPlace Place { get; }
        string Text { get; }
    }

    public interface IRelationship : ICitationContainer, INoteContainer
    {
        RelationshipID ID { get; }
        RelationshipNature Nature { get; }
        IPerson Primary { get; }
        IPerson Secondary { get; }
        FactManager Facts { get; }
    }

    public interface IRepository
    {
        int ID { get; }
        string Address { get; }
        string Email { get; }
        string Name { get; }
        string Phone { get; }
    }

    public interface IMasterSource
    {
        int ID { get; }
        string Author { get; }
        string Title { get; }
        string Comment { get; }
        string CallNumber { get; }
        string PublisherName { get; }
        string PublishDate { get; }
        string PublisherLocation { get; }
        IRepository Repository { get; }
    }

    public interface ICitation
    {
        SourceID ID { get; }
        string CitationText { get; }
        string Location { get; }
        IMasterSource Master { get; }
    }
}
