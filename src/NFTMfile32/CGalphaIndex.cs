/*
 * Loads every person from a data service into a list sorted by family name and then given name,
 * and exposes it as a record cursor that reports results as GenapiReturnCode values. createIndex
 * must run first: it fills the list, sets m_tot and resets m_cur to -1. All navigation methods
 * share m_cur and m_tot. getName parses a person XML fragment into a temporary person and
 * binary-searches for it with the same comparer, so the search and the sort order agree; m_deb,
 * when set, receives trace output.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
	/// <summary>
	/// Orders people by lower-cased family name, then lower-cased given name; the suffix is not
	/// compared. A missing person, name or name part becomes null, which sorts before any string.
	/// </summary>
	public class PersonComparer : IComparer<IPerson>
	{
        /// <summary>
        /// Two nulls give 0, a null a gives -1 and a null b gives 1; otherwise string.CompareTo
        /// decides, which compares by the current culture. The ref parameters are only read, never
        /// assigned.
        /// </summary>
        public int compareNulls(ref string astr, ref string bstr)
        {
            if (astr == null)
            {
                if (bstr == null) return 0;
                else return -1;
            }
            if (bstr == null) return 1;
            return astr.CompareTo(bstr);
        }

        public int Compare(IPerson a, IPerson b)
        {
            int rv;
            string aName, bName;
            if ((a != null) && (a.Name != null) && (a.Name.FamilyName != null)) aName = a.Name.FamilyName.ToLower();
            else aName = null;
            if ((b != null) && (b.Name != null) && (b.Name.FamilyName != null)) bName = b.Name.FamilyName.ToLower();
            else bName = null;
            // Given names are compared only when family names tie, so "Smith, Ann" sorts before
            // "smith, Bob"; aName and bName are reused for the given names.
            if ((rv = compareNulls(ref aName, ref bName)) != 0)
            {
                return rv;
            }
            if ((a != null) && (a.Name != null) && (a.Name.GivenName != null)) aName = a.Name.GivenName.ToLower();
            else aName = null;
            if ((b != null) && (b.Name != null) && (b.Name.GivenName != null)) bName = b.Name.GivenName.ToLower();
            else bName = null;
            return compareNulls(ref aName, ref bName);
        }
	}


    public class CGalphaIndex
    {
        /// <summary>
        /// -1 means before the first element, so the first getNext returns index 0.
        /// </summary>
        public int m_cur;                // current array element 0..n-1
        public int m_tot;                // total count of sorted items

        /// <summary>
        /// Stays null until createIndex runs, so every method that indexes it depends on that call.
        /// </summary>
        private List<IPerson> m_sortedPeople = null;

        public StreamWriter m_deb = null;

        public void createIndex(IDataService dataService)
        {
            IList<IPerson> people;

            if (m_deb != null)
            {
                m_deb.Write("\tCGalphaIndex/createIndex We're in!\n");
                m_deb.Flush();
            }
            people = dataService.People.GetAll();
            if (m_deb != null)
            {
                m_deb.Write("\tCGalphaIndex/createIndex Did GetAll\n");
                m_deb.Flush();
            }
            // Copies the service's collection so that sorting does not reorder it.
            m_sortedPeople = new List<IPerson>(people);
            if (m_deb != null)
            {
                m_deb.Write("\tCGalphaIndex/createIndex Did new List <IPerson>\n");
                m_deb.Flush();
            }
            m_sortedPeople.Sort(new PersonComparer());
            if (m_deb != null)
            {
                m_deb.Write("\tCGalphaIndex/createIndex Did Sort\n");
                m_deb.Flush();
            }
            m_tot = m_sortedPeople.Count;
            if (m_deb != null)
            {
                m_deb.Write("\tCGalphaIndex/createIndex tot people {0}\n", m_tot);
                m_deb.Flush();
                m_deb.Flush();
            }
            // After a rebuild, getNext starts at index 0 and getCurrent reports r4after until the
            // cursor is moved.
            m_cur = -1;
        }

        public GenapiReturnCode getFirst(out IPerson p)
        {
            if (m_tot == 0)
            {
                p = null;
                return GenapiReturnCode.r4eof;
            }
            m_cur = 0;
            p = m_sortedPeople[m_cur];

            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getNext(out IPerson p)
        {
            // With m_tot 5, the cursor at 4 is the last element and yields r4eof. On an empty list
            // m_tot - 1 is -1, so a cursor of -1 also stops here.
            if (m_cur >= (m_tot - 1))
            {   
                p = null;
                if (m_deb != null) { m_deb.Write("\tCGalphaIndex/getNext eof\n"); m_deb.Flush(); }
                return GenapiReturnCode.r4eof;
            }
            p = m_sortedPeople[++m_cur];
            if (m_deb != null) { m_deb.Write("\tCGalphaIndex/getNext returning {0} [{1}] {2}\n", m_cur, m_sortedPeople[m_cur].ID, m_sortedPeople[m_cur].Name); m_deb.Flush(); }

            return GenapiReturnCode.D4OK;
        }

        /// <summary>
        /// Reads by absolute index and leaves m_cur unchanged.
        /// </summary>
        public GenapiReturnCode getr_pe(int recno, out IPerson p)
        {
            p = null;

            if (recno < 0)
            {
                return GenapiReturnCode.r4bof;
            }
            if (recno >= m_tot)
            {
                return GenapiReturnCode.r4after;
            }


            p = m_sortedPeople[recno];
            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getCurrent(out IPerson p)
        {
            p = null;
            // Any cursor outside 0..m_tot-1, including -1 after createIndex, reports r4after.
            if ((0 <= m_cur) && (m_cur < m_tot))
            {
                p = m_sortedPeople[m_cur];
                return GenapiReturnCode.D4OK;
            }
            return GenapiReturnCode.r4after;
        }

        public GenapiReturnCode skip(int much)
        {
            // The move happens only if the target stays inside 0..m_tot-1. Otherwise the cursor is
            // unchanged and r4eof is returned for both backward and forward overruns.
            if ((((m_cur + much) < m_tot) && ((m_cur + much) >= 0)))
            {
                m_cur += much;
                return GenapiReturnCode.D4OK;
            }
            return GenapiReturnCode.r4eof;
        }

        public GenapiReturnCode setPosition(double pos)
        {
            if (pos > 1.0) return GenapiReturnCode.r4eof;
            if (pos < 0.0) return GenapiReturnCode.r4bof;
            // Truncates the fraction to an index: with m_tot 10, pos 0.35 gives 3. pos 1.0 gives
            // m_tot, one past the last element, which getCurrent reports as r4after.
            m_cur = (int)(m_tot * pos);
            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getPosition(out double pos)
        {
            // The inverse of setPosition: cursor 3 of 10 gives 0.3.
            pos = (double)m_cur / (double)m_tot;
            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode setCurRec(int curRec)
        {
            // curRec equal to m_tot is accepted as one past the end, as setPosition(1.0) is.
            if (curRec > m_tot) return GenapiReturnCode.r4eof;
            if (curRec < 0) return GenapiReturnCode.r4bof;
            m_cur = curRec;
            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getPrevious(out IPerson p)
        {
            // At index 0 or -1 the cursor stays where it is and r4bof is returned.
            if (m_cur <= 0)
            {
                p = null;
                return GenapiReturnCode.r4bof;
            }
            p = m_sortedPeople[--m_cur];
            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getName(string personXML, out IPerson pRet)
        {
            string given;
            string surname;
            string suffix;
            IPerson tmpP;
            IPersonName tmpName;

            pRet = null;

            // Missing name parts come back as empty strings, so the probe compares "" rather than
            // null and sorts after people with no family name.
            pullName(personXML, out given, out surname, out suffix);
            tmpName = new TempPersonName(given, surname, suffix);
            tmpP = new TempPerson(); 
            tmpP.Name = tmpName;

            // The list was sorted with this same comparer in createIndex, which BinarySearch
            // needs. A miss returns the complement of the insertion point, e.g. -4 becomes 3, the
            // first person sorting after the probe. Among duplicate names, any matching index may
            // be returned.
            m_cur = m_sortedPeople.BinarySearch(tmpP, new PersonComparer());
            if (m_cur < 0) m_cur = ~m_cur;  // if not found, BinarySearch returns the bitwise complement of the correct index

            // An insertion point equal to Count means the probe sorts after every person.
            if (m_cur < m_sortedPeople.Count)
            {
                pRet = m_sortedPeople[m_cur];
                if (m_deb != null)
                {
                    m_deb.Write("\tCGalphaIndex/getName [{0}] \"{1}/{2}\" -> ", m_cur, given, surname);
                    if (pRet != null) m_deb.Write("{0}\n", pRet.Name);
                    m_deb.Flush();
                }

                return GenapiReturnCode.D4OK;
            }
            else
            {
                if (surname.Length == 0 || surname[0] < 'A')
                {   // String is empty or starts with a digit
                    // Digits are alphabetically prior to 'A' 
                    return GenapiReturnCode.r4bof;
                }
                return GenapiReturnCode.r4eof;
            }
        }

        /// <summary>
        /// Fills given, surname and suffix from the InnerText of name/given, name/family and
        /// name/suffix under a person element. Any part that is absent stays "". LoadXml throws
        /// XmlException on malformed input.
        /// </summary>
        public void pullName(string bufin, out string given, out string surname, out string suffix)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement pp;

            XmlElement gvn;
            XmlElement surn;
            XmlElement suff;

            pp = null;
            given = surname = suffix = "";
            // Leaves no resolver, so DTDs and external entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(bufin);
            // Skips a leading XML declaration so that node is the root element. Its child elements
            // are then searched by name.
            XmlNode node = doc.FirstChild;
            if ((node.NodeType == XmlNodeType.XmlDeclaration) && (node.NextSibling != null))
            {
                node = node.NextSibling;
            }

            XmlElement pple = node["persons"];
            if (pple != null)
            { // The <person> element is subordinate to the multiple <persons> element
                // The indexer returns only the first matching child, so only the first person
                // under persons is used.
                pp = pple["person"];
            }
            else
            {   // The <person> element is not subordinate to a multiple <persons> element
                pp = node["person"];
            }
            if (pp == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\t'person' node not found\n");
                    m_deb.Flush();
                }
                return;
            }

            XmlElement nm = pp["name"];
            if (nm == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\t'name' node not found\n");
                    m_deb.Flush();
                }
                return;
            }
            gvn = nm["given"];
            if (gvn != null) given = gvn.InnerText;
            else if (m_deb != null)
            {
                m_deb.Write("\t'given' node not found\n");
                m_deb.Flush();
            }
            surn = nm["family"];
            if (surn != null) surname = surn.InnerText;
            else if (m_deb != null)
            {
                m_deb.Write("\t'family' node not found\n");
                m_deb.Flush();
            }
            suff = nm["suffix"];
            if (suff != null)
            {
                suffix = suff.InnerText;
            }
        }
    }
}
