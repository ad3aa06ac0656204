using System;
using System.Collections;
using System.IO;
using System.Xml;
using MyFamily.Shared.Interfaces;
using MyFamily.Shared.ReadWrite;

namespace NFTMfile
{
    /// <summary>
    /// Splits one person XML document into name, gender, note and queues of events, relationships,
    /// parent elements and child ids. Each queue has an iterator that the next and init methods
    /// walk.
    /// </summary>
    public class CGpersonExtract
    {
        public Queue m_events;           // array of event nodes
        public IEnumerator m_eventIter;
        public Queue m_childs;          // array of child ids
        public IEnumerator m_childIter;
        public Queue m_relationships;   // spouse or parent relation
        public IEnumerator m_relationIter;
        public Queue m_parents;
        public IEnumerator m_parentIter;

        public XmlElement m_name;
        public string m_gender;
        public string m_note;
        public PersonID m_id;
        public StreamWriter m_deb;
        public string m_type;

        public CGpersonExtract()
        {
            m_events = null;
            m_childs = null;
            m_relationships = null;
            m_parents = null;
            m_name = null;
            m_gender = "";
            m_note = "";
            m_id = 0;
            m_deb = null;
            m_name = null;
        }
        /// <summary>
        /// excerpt must have run first: the iterators are only assigned there, so before that Reset
        /// is called on null.
        /// </summary>
        public void
        initEv()
        {
            m_eventIter.Reset();
        }
        public void
        initCh()
        {
            m_childIter.Reset();
        }
        public void
        initRel()
        {
            m_relationIter.Reset();
        }
        public void
        initPar()
        {
            m_parentIter.Reset();
        }
        /// <summary>
        /// Clears all fields, then reads the first "person" under "persons" in the document's first
        /// child. Returns false if either element is missing, leaving the queues empty.
        /// </summary>
        public bool
        excerpt(CGxmlDocument Xperson)
        {
            XmlElement ePerson, elem;
            XmlNode person, attr;
            int id;
            string strId;

            m_events = new Queue();
            m_childs = new Queue();
            m_relationships = new Queue();
            m_parents = new Queue();
            m_name = null;
            m_gender = "";
            m_note = "";
            m_id = 0;


            person = Xperson.FirstChild["persons"];
            if (person == null)
                return false;
            ePerson = person["person"];
            if (ePerson == null)
                return false;
            // The id attribute is optional, so m_id stays 0 without it. Non-numeric text makes
            // Convert.ToInt32 throw FormatException.
            attr = ePerson.Attributes.GetNamedItem("id");
            if (attr != null)
                m_id = (PersonID)Convert.ToInt32(attr.Value);
            if (m_deb != null)
            {
                m_deb.Write("Excerpting/{1} ID {0}\n",
                                m_id, m_type);
                m_deb.Flush();
            }

            elem = ePerson["gender"];
            if (elem != null)
                m_gender = elem.FirstChild.Value;
            // Every child of person must be an element. A text or comment node here makes the cast
            // throw InvalidCastException.
            elem = (XmlElement)ePerson.FirstChild;
            while (elem != null)
            {
                switch (elem.Name)
                {
                    // A repeated name or note keeps only the last one. Events, relationships and
                    // parents are queued in document order.
                    case "name":
                        m_name = elem;
                        break;
                    case "event":
                        m_events.Enqueue(elem);
                        break;
                    case "note":
                        m_note = elem.FirstChild.Value;
                        break;
                    case "relationship":
                        m_relationships.Enqueue(elem);
                        break;
                    case "parent":
                        m_parents.Enqueue(elem);
                        break;
                    case "child":
                        // GetAttribute returns an empty string when the attribute is absent, so a
                        // child without an id is skipped, not queued as 0.
                        strId = elem.GetAttribute("id");
                        if (strId == null || strId.Length == 0)
                            break;
                        id = Convert.ToInt32(strId);
                        m_childs.Enqueue(id);
                        break;
                    default:
                        break;
                }
                elem = (XmlElement)elem.NextSibling;
            }

            // Enumerators are taken only after the queues are complete. Changing a queue
            // afterwards invalidates them, and MoveNext would then throw.
            m_eventIter = m_events.GetEnumerator();
            m_childIter = m_childs.GetEnumerator();
            m_relationIter = m_relationships.GetEnumerator();
            m_parentIter = m_parents.GetEnumerator();
            return true;
        }
        /// <summary>
        /// Returns one item per call: all events first, then all relationships, each copied under a
        /// person element carrying m_id. When both are used up it returns a zero reply with
        /// r4after. Before excerpt it returns r4after with an empty document.
        /// </summary>
        public GenapiReturnCode
        nextEvent(out CGxmlDocument evXMLdoc)
        {
            evXMLdoc = new CGxmlDocument();
            if (m_eventIter == null)
            {
                if (this.m_deb != null)
                {
                    m_deb.Write("\tCGpersonExtract/nextEvent m_eventIter is null");
                    m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
            }
            // The body always returns, so this loop yields at most one item per call.
            while (m_eventIter.MoveNext())
            {
                XmlElement events = evXMLdoc.writeHeader();

                XmlElement person = evXMLdoc.CreateElement("person");
                events.AppendChild(person);
                person.SetAttribute("id", this.m_id.ToString());
                XmlElement ev = (XmlElement)m_eventIter.Current;
                if (ev != null)
                {
                    XmlNode temp = evXMLdoc.ImportNode(ev, true);
                    person.AppendChild(temp);
                }
                return GenapiReturnCode.D4OK;
            }
            // Reached only once events are exhausted. The relationship iterator is assumed to
            // exist whenever the event iterator does.
            while (m_relationIter.MoveNext())
            {
                XmlElement events = evXMLdoc.writeHeader();

                XmlElement person = evXMLdoc.CreateElement("person");
                events.AppendChild(person);
                person.SetAttribute("id", this.m_id.ToString());
                XmlElement rel = (XmlElement)m_relationIter.Current;
                if (rel != null)
                {
                    XmlNode temp = evXMLdoc.ImportNode(rel, true);
                    person.AppendChild(temp);
                }
                return GenapiReturnCode.D4OK;
            }
            evXMLdoc.makeZeroReply();
            return GenapiReturnCode.r4after;
        }
        /// <summary>
        /// Returns null once all parent elements have been returned.
        /// </summary>
        public XmlElement
        nextParent()
        {
            if (!m_parentIter.MoveNext())
                return null;
            return (XmlElement)m_parentIter.Current;
        }
        /// <summary>
        /// Returns 0 at the end of the sequence, so a child whose id is 0 cannot be told apart from
        /// the end.
        /// </summary>
        public int
        nextChild()
        {
            if (!m_childIter.MoveNext())
                return 0;
            return (int)m_childIter.Current;
        }
        /// <summary>
        /// Given John, family Smith, id 12 and one event with type Birth and date 1900, this gives
        /// "John Smith (12), Birth 1900 " plus a newline. m_events must exist, so excerpt must have
        /// run.
        /// </summary>
        public override string
        ToString()
        {
            string s = "";
            bool ok;
            XmlElement name = (m_name != null) ? m_name["given"] : null;
            XmlElement surname = (m_name != null) ? m_name["family"] : null;
            if (name != null && name.FirstChild != null)
                s = name.FirstChild.Value;
            if (surname != null && surname.FirstChild != null)
            {
                // The space goes in only when a given name is present, so a family-only name gives
                // "Smith (12)".
                if (s.Length > 0)
                    s = s.Insert(s.Length, " ");
                s = s.Insert(s.Length, surname.FirstChild.Value);
            }
            s += string.Format(" ({0})", m_id);
            IEnumerator eventIter = m_events.GetEnumerator();
            ok = eventIter.MoveNext();
            while (ok)
            {
                XmlElement ev = (XmlElement)eventIter.Current;
                s += ", ";
                name = ev["type"];
                if (name != null)
                    s += name.FirstChild.Value + " ";
                name = ev["date"];
                if (name != null)
                    s += name.FirstChild.Value + " ";
                name = ev["place"];
                if (name != null)
                    s += name.FirstChild.Value + " ";
                ok = eventIter.MoveNext();
            }
            s = s.Insert(s.Length, "\n");
            return s;
        }
    }
}
