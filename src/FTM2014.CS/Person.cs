/*
 * Builds an XML description of one person from a family-tree data model. getPerson always writes a
 * person record with name, gender and parent references. Flag bits in the requested type add the
 * person's events, children and relationships. genEvent turns a single fact, or a relationship
 * without facts, into an event element, and genParent emits a parent reference; both create nodes
 * in the document that getPerson creates and passes by ref. Preferred facts are marked by first
 * collecting their IDs and then matching each fact from GetAll against that list. The caller sets
 * the public fields m_deb and m_recno before getPerson; m_deb also enables a trace and a saved
 * file copy of each document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    public class CGperson
    {
        public StreamWriter m_deb;
        /// <summary>
        /// Written verbatim into the person element's recno attribute; this class never changes it
        /// after construction.
        /// </summary>
        public int          m_recno;

        public CGperson()
        {
            m_deb = null;
            m_recno = 0;
        }
        //***********************************************
        private XmlElement genEvent(ref CGxmlDocument xd, IFact fact, bool bPreferred)
        {
            return genEvent(ref xd, fact, 0, bPreferred, null);
        }
        //***********************************************
        private XmlElement genEvent(ref CGxmlDocument xd, IFact fact, int spouseID, bool bPreferred, IRelationship rel)
        {
            XmlElement  X_event, X_elem;
            bool        gotOne = false;
            int         citaCount = 0;

            if (m_deb != null)
            {
                m_deb.Write("CGperson/genEvent:");
                if (fact != null)
                    m_deb.Write(" fact.ID = {0}", fact.ID);
                if (rel != null)
                    m_deb.Write(" rel.ID = {0}", rel.ID);
                m_deb.Write("\n");
                m_deb.Flush();
            }
            if (rel != null)
                citaCount = rel.Citations.Count;
            else if (fact != null)
                citaCount = fact.Citations.Count;

            if (m_deb != null)
            {
                m_deb.Write("CGperson/genEvent: citaCount = {0}\n", citaCount);
                m_deb.Flush();
            }

            // skip some event types
            if (fact != null)
            {
                // Type IDs 1 and 48 are dropped when citaCount is zero, and type 1001 is dropped
                // when its text is _TAG or _UID. Because citaCount may be the relationship's
                // count, a relationship fact of type 1 or 48 is kept whenever the relationship has
                // citations.
                switch ((int)fact.Type.ID)
                {
                    case 1:
                    case 48:
                        if (citaCount == 0)
                            return null;
                        break;
                    case 1001:
                        if ((fact.Type.ToString() == "_TAG") || (fact.Type.ToString() == "_UID"))
                            return null;
                        break;
                }
            }

            X_event = xd.CreateElement("event");
            if (fact != null)
                X_event.SetAttribute("id", fact.ID.ToString());
            if (citaCount > 0)
                X_event.SetAttribute("citations", citaCount.ToString());
            // The attribute value comes from bool.ToString, so it reads True; for non-preferred
            // events the attribute is left out rather than set to False.
            if (bPreferred)
                X_event.SetAttribute("preferred", bPreferred.ToString());

            if (fact != null)
            {
                XmlElement  X_type;
                XmlText     X_type_text;

                X_type = xd.CreateElement("type");
                X_type.SetAttribute("val", fact.Type.ID.ToString());
                X_type_text = xd.CreateTextNode(fact.Type.ToString());
                X_type.AppendChild(X_type_text);
                X_event.AppendChild(X_type);
            }
            else
            {
                XmlElement  X_type;
                XmlText     X_type_text;

                X_type = xd.CreateElement("type");
                X_type_text = xd.CreateTextNode("Marriage");
                X_type.AppendChild(X_type_text);
                X_event.AppendChild(X_type);
            }

            // When a date exists, all four parts are written: day, month, year and modifier. A
            // reader of the XML can rely on finding them together.
            if (fact != null && fact.Date != null)
            {
                XmlElement  X_date, X_day, X_month, X_year, X_modifier;
                XmlText     X_day_text, X_month_text, X_year_text, X_modifier_text;

                X_date = xd.CreateElement("date");

                X_day = xd.CreateElement("day");
                X_day_text = xd.CreateTextNode(fact.Date.Day.ToString());
                X_day.AppendChild(X_day_text);
                X_date.AppendChild(X_day);

                X_month = xd.CreateElement("month");
                X_month_text = xd.CreateTextNode(fact.Date.Month.ToString());
                X_month.AppendChild(X_month_text);
                X_date.AppendChild(X_month);

                X_year = xd.CreateElement("year");
                X_year_text = xd.CreateTextNode(fact.Date.Year.ToString());
                X_year.AppendChild(X_year_text);
                X_date.AppendChild(X_year);

                X_modifier = xd.CreateElement("modifier");
                X_modifier_text = xd.CreateTextNode(fact.Date.Modifier.ToString());
                X_modifier.AppendChild(X_modifier_text);
                X_date.AppendChild(X_modifier);

                X_event.AppendChild(X_date);
                // gotOne only feeds the trace at the end of the method; it does not decide whether
                // the event is returned.
                gotOne = true;
            }

            if (fact != null && fact.Place != null)
            {
                XmlText X_place_text;

                X_elem = xd.CreateElement("place");
                X_place_text = xd.CreateTextNode(fact.Place.Name.ToString());
                X_elem.AppendChild(X_place_text);
                X_elem.SetAttribute("id", fact.Place.ID.ToString());
                X_event.AppendChild(X_elem);
                gotOne = true;
            }
            if (spouseID != 0)
            {
                X_elem = xd.CreateElement("spouse");
                X_elem.SetAttribute("id", spouseID.ToString());
                X_event.AppendChild(X_elem);
                gotOne = true;
            }
            if (fact != null && fact.Text != null && fact.Text.Length > 0)
            {
                XmlText X_text_text;

                X_elem = xd.CreateElement("text");
                X_text_text = xd.CreateTextNode(fact.Text);
                X_elem.AppendChild(X_text_text);
                X_event.AppendChild(X_elem);
                gotOne = true;
            }
            // The relationship ID is cast to int both for the positive test and for the attribute,
            // so the written id is that numeric value.
            if (rel != null && (int)rel.ID > 0)
            {
                X_elem = xd.CreateElement("relationship");
                X_elem.SetAttribute("id", Convert.ToString((int)rel.ID));
                X_event.AppendChild(X_elem);
                gotOne = true;
            }

            // Traces facts with type IDs above 1000 that produced nothing beyond the type element,
            // such as a fact with no date, place, spouse, text or relationship.
            if (fact != null && (int)fact.Type.ID > 1000 && m_deb != null && !gotOne)
            {
                m_deb.Write("\tCGperson/genEvent skipped type {0} \"{1}\"\n", fact.ID, fact.ToString());
                m_deb.Flush();
            }

            return X_event;
        }
        //***********************************************
        private XmlElement genParent(ref CGxmlDocument xd, IPerson parent)
        {
            XmlElement  X_parent, X_gender;
            XmlText     X_gender_text;

            X_parent = xd.CreateElement("parent");
            X_parent.SetAttribute("id", parent.ID.ToString());
            X_parent.SetAttribute("pid", parent.PID.ToString());

            X_gender = xd.CreateElement("gender");
            X_gender_text = xd.CreateTextNode(parent.Sex.ToString());
            X_gender.AppendChild(X_gender_text);
            X_parent.AppendChild(X_gender);

            return X_parent;
        }
        //***********************************************
        public GenapiReturnCode getPerson(IPerson p, out CGxmlDocument personXMLdoc)
        {
            // Passes getPersonType.BASIC, so the events, children and relationships sections run
            // only for flag bits that BASIC contains.
            return getPerson(p, out personXMLdoc, getPersonType.BASIC);
        }
        //***********************************************
        public GenapiReturnCode getPerson(IPerson p, out CGxmlDocument personXMLdoc, getPersonType type)
        {
            // Caps how many preferred fact IDs and preferred relationship IDs are remembered. A
            // preferred fact beyond the 40th is still written, but without the preferred
            // attribute.
            const int maxEvents = 40;
            XmlElement root, rec, name, given, family, suffix, gender;
            XmlElement eventX;
            XmlText givenText, familyText, suffixText, genderText;

            personXMLdoc = null;

            if (p == null)
                return GenapiReturnCode.r4after;    // aka FTM_API_BAD_ARGS

            personXMLdoc = new CGxmlDocument();

            // writeHeader supplies the element that receives the person record.
            root = personXMLdoc.writeHeader();

            rec = personXMLdoc.CreateElement("person");
            root.AppendChild(rec);

            rec.SetAttribute("id", p.ID.ToString());
            rec.SetAttribute("pid", p.PID.ToString());
            rec.SetAttribute("recno", m_recno.ToString());
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson type {3} doing ID={0}, recno={2} {1}\n", p.ID, p.Name, m_recno, type);
                m_deb.Flush();
            }

            // The name element is always added; it stays empty when p.Name is null or all its
            // parts are null or blank.
            name = personXMLdoc.CreateElement("name");
            if (p.Name != null)
            {
                if (p.Name.GivenName != null && p.Name.GivenName.Length > 0)
                {
                    given = personXMLdoc.CreateElement("given");
                    givenText = personXMLdoc.CreateTextNode(p.Name.GivenName);
                    given.AppendChild(givenText);
                    name.AppendChild(given);
                }
                if (p.Name.FamilyName != null && p.Name.FamilyName.Length > 0)
                {
                    family = personXMLdoc.CreateElement("family");
                    familyText = personXMLdoc.CreateTextNode(p.Name.FamilyName);
                    family.AppendChild(familyText);
                    name.AppendChild(family);
                }
                if (p.Name.NameSuffix != null && p.Name.NameSuffix.Length > 0)
                {
                    suffix = personXMLdoc.CreateElement("suffix");
                    suffixText = personXMLdoc.CreateTextNode(p.Name.NameSuffix);
                    suffix.AppendChild(suffixText);
                    name.AppendChild(suffix);
                }
            }
            rec.AppendChild(name);

            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson gender {0}\n", p.Sex);
                m_deb.Flush();
            }

            gender = personXMLdoc.CreateElement("gender");
            genderText = personXMLdoc.CreateTextNode(p.Sex.ToString());
            gender.AppendChild(genderText);
            rec.AppendChild(gender);

            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson done gender\n");
                m_deb.Flush();
            }

            if ((type & getPersonType.EVENTS) != 0)
            {
                FactID[] prefFacts;

                prefFacts = new FactID[maxEvents];

                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson did 'new FactID'\n");
                    m_deb.Flush();
                }

                int i, j;
                i = 0;

                if (p.Facts != null)
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGperson/getPerson before 'p.Facts.GetPreferred'\n");
                        m_deb.Flush();
                    }

                    // A failure in GetPreferred is only logged. The facts below are still written,
                    // and only those whose IDs were gathered before the failure are marked
                    // preferred.
                    try
                    {
                        foreach (IFact f in p.Facts.GetPreferred())
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\tCGperson/getPerson in 'p.Facts.GetPreferred' loop\n");
                                m_deb.Flush();
                            }
                            if (i < maxEvents)
                                prefFacts[i++] = f.ID;
                        }
                    }
                    catch( Exception ex )
                    {

                        if (m_deb != null)
                        {
                            m_deb.Write("Exception caught at p.Facts.GetPreferred is {0}\n", ex.Message);
                            m_deb.Flush();
                        }
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGperson/getPerson before 'p.Facts.GetAll'\n");
                        m_deb.Flush();
                    }

                    foreach (IFact f in p.Facts.GetAll())
                    {
                        bool gotPref;

                        gotPref = false;
                        // A null entry ends the walk, so facts after it are not written.
                        if (f == null)
                            break;

                        // Linear search over the i preferred IDs collected above; i never exceeds
                        // maxEvents, so the index stays in range.
                        for (j = 0; (j < i) && (j < maxEvents); j++)
                        {
                            if (prefFacts[j] == f.ID)
                            {
                                gotPref = true;
                                break;
                            }
                        }
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCGperson/getPerson got fact {0} {1} {2}\n", f.ID, f.Type.ToString(), f.ToString());
                            m_deb.Flush();
                        }
                        eventX = genEvent(ref personXMLdoc, f, gotPref);
                        // genEvent returns null for skipped fact types, which are left out of the
                        // record.
                        if (eventX != null)
                            rec.AppendChild(eventX);
                        if (m_deb != null)
                        {
                            m_deb.Write("CGperson/getPerson: returned from genEvent\n");
                            m_deb.Flush();
                        }
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("CGperson/getPerson: after \"foreach (fact)\"\n");
                        m_deb.Flush();
                    }
                }
            }

            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson after 'if (p.Facts != null)'\n");
                m_deb.Flush();
            }

            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson before parents\n");
                m_deb.Flush();
            }

            // Parents are written whatever the type flags, each only when present.
            if (p.Father != null)
            {
                rec.AppendChild(genParent(ref personXMLdoc, p.Father));
            }
            if (p.Mother != null)
            {
                rec.AppendChild(genParent(ref personXMLdoc, p.Mother));
            }

            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson after parents\n");
                m_deb.Flush();
            }

            if ((type & getPersonType.CHILDREN) != 0)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson children\n");
                    m_deb.Flush();
                }
                // Each child is written as an id and pid reference only.
                foreach (IChild child in p.GetChildren())
                {
                    XmlElement x_child;

                    x_child = personXMLdoc.CreateElement("child");
                    x_child.SetAttribute("id", child.Person.ID.ToString());
                    x_child.SetAttribute("pid", child.Person.PID.ToString());
                    rec.AppendChild(x_child);
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson child {0}\n", child.Person.ID);
                        m_deb.Flush();
                    }
                }
            }

            if ((type & getPersonType.RELATIONSHIPS) != 0)
            {
                int j;
                RelationshipID[] prefRels;
                IRelationship preferredRels;

                prefRels = new RelationshipID[maxEvents];

                j = 0;

                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson GetPreferredRelationship\n");
                    m_deb.Flush();
                }

                // At most one preferred relationship is returned here; it is stored at
                // prefRels[0].
                preferredRels = p.GetPreferredRelationship();
                if (preferredRels != null && j < maxEvents)
                        prefRels[j++] = preferredRels.ID;

                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson relationships\n");
                    m_deb.Flush();
                }

                // Each relationship becomes a relationship element naming the other partner,
                // followed by event elements for its facts, all appended directly to the person
                // record.
                foreach (IRelationship relationship in p.GetRelationships(false))
                {
                    int citaCount;
                    XmlElement X_relationship, X_other;
                    IPerson     pOther;

                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson We're in 'foreach'\n");
                        m_deb.Flush();
                    }
            
                    if (relationship.Citations != null)
                    {
                        citaCount = relationship.Citations.Count;
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'citaCount'\n");
                        m_deb.Flush();
                    }

                    X_relationship = personXMLdoc.CreateElement("relationship");
                    X_relationship.SetAttribute("id", relationship.ID.ToString());
                    // The child element is named after the Nature text, so every Nature value must
                    // be a valid XML name; otherwise CreateElement throws.
                    X_other = personXMLdoc.CreateElement(relationship.Nature.ToString());
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'relationship.Nature = {0}'\n", relationship.Nature.ToString());
                        m_deb.Flush();
                    }

                    // Picks the side that is not p. For example, Primary p and Secondary s give s.
                    // If Primary is null or is another person, Primary is taken, which can itself
                    // be null.
                    if (relationship.Primary != null && relationship.Primary.ID == p.ID)
                    {
                        pOther = relationship.Secondary;
                    }
                    else
                    {
                        pOther = relationship.Primary;
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'relationship.Secondary'\n");
                        m_deb.Flush();
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson relationship ID {0}", relationship.ID);
                        if (pOther != null)
                            m_deb.Write(" other ID {0}\n", pOther.ID);
                        m_deb.Write("\n");
                        m_deb.Flush();
                    }

                    // Without another person the relationship element is dropped, but the events
                    // below are still appended, with spouse ID 0, so they carry no spouse element.
                    if (pOther != null)
                    {
                        X_other.SetAttribute("id", pOther.ID.ToString());
                        X_other.SetAttribute("pid", pOther.PID.ToString());

                        X_relationship.AppendChild(X_other);

                        rec.AppendChild(X_relationship);
                    }

                    if (relationship.Facts != null && relationship.Facts.Count > 0)
                    {
                        int i;
                        FactID[] prefFacts;

                        if (m_deb != null)
                        {
                            m_deb.Write("\t\t\tCGperson/getPerson relationship.Facts != null\n");
                            m_deb.Flush();
                        }

                        // Preferred facts are gathered per relationship, with the same 40-entry
                        // cap.
                        prefFacts = new FactID[maxEvents];
                        i = 0;
                        foreach (IFact f in relationship.Facts.GetPreferred())
                        {
                            if (i < maxEvents)
                                prefFacts[i++] = f.ID;
                        }
                        IList <IFact> facts = relationship.Facts.GetAll();
                        if (facts != null && facts.Count > 0)
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\t\t\tCGperson/getPerson facts.Count {0}\n", facts.Count);
                                m_deb.Flush();
                            }

                            foreach (IFact f in facts)
                            {
                                if (m_deb != null)
                                {
                                    m_deb.Write("\t\t\t\tCGperson/getPerson got relationship {0} fact {1} {2} {3}\n", (int)relationship.ID, f.ID, f.Type.ToString(), f.ToString());
                                    m_deb.Flush();
                                }
                                int otherID;
                                bool gotPref;

                                if (pOther != null)
                                    otherID = (int)pOther.ID;
                                else
                                    otherID = 0;

                                gotPref = false;
                                // j is reused here; the preferred-relationship count it held is
                                // not read after this point.
                                for (j = 0; j < i; j++)
                                {
                                    if (prefFacts[j] == f.ID)
                                    {
                                        gotPref = true;
                                        break;
                                    }
                                }
                                // Passing the relationship makes genEvent take the relationship's
                                // citation count and add a relationship reference to the event.
                                eventX = genEvent(ref personXMLdoc, f, otherID, gotPref, relationship);

                                if (eventX != null)
                                    rec.AppendChild(eventX);
                            }
                        }
                        else
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\t\tCGperson/getPerson 'facts = null' or facts.Count = {2}  other.ID {0} relationship.ID {1}\n", (pOther != null) ? (int)pOther.ID : 0, relationship.ID, (facts != null) ? facts.Count : 0);
                                m_deb.Flush();
                            }
                            // When Facts reports a count but GetAll returns nothing, one event is
                            // still written, typed Marriage, carrying the spouse and relationship
                            // references.
                            eventX = genEvent(ref personXMLdoc, null, (pOther != null) ? (int)pOther.ID : 0, false, relationship);
                            if (eventX != null)
                                rec.AppendChild(eventX);
                        }
                    }
                    else if (m_deb != null)
                    {
                        // Relationships with no facts at all produce no event, unlike the empty
                        // GetAll case above.
                        m_deb.Write("\t\t\tCGperson/getPerson relationship.Facts = null or .Count = 0\n");
                        m_deb.Flush();
                    }
                }
            }
            if (m_deb != null)
            {
                string fName;

                // When tracing is on, each document is also saved under the person's ID; for
                // example, ID 42 gives C:\temp\FTM-42.XML. Save throws if the folder does not
                // exist.
                fName = "C:\\temp\\FTM-" + p.ID.ToString() + ".XML";

                personXMLdoc.Save(fName);
            }

            return GenapiReturnCode.D4OK;
        }
        // ********************************************************
    } // class CGperson
    // ********************************************************
} // namespace NFTMfile
