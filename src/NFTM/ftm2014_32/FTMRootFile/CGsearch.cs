/*
 * Runs a name search over a data service's people and then hands out the matches one at a time.
 * performSearch parses the search XML, takes the given and family name text through
 * CGpersonExtract, lower-cases both, and stores a FindAll enumerator filtered by CompareCriteria.
 * getFirstMatch and getNextMatch then walk that enumerator, so performSearch must run first. Each
 * new search replaces both the criteria and the enumerator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Xml;
using MyFamily.Shared.Interfaces;
using MyFamily.Shared.ReadWrite;

namespace NFTMfile
{
    class CGsearch
    {
        CGpersonExtract m_searchEx;
        public IEnumerator m_searchIter;
        string   m_given, m_surname;
        string str;
        public StreamWriter m_deb;

        public CGsearch()
        {
            m_given = m_surname = null;
            str = null;
        }
        /// <summary>
        /// Case-insensitive substring test used as the FindAll predicate: a null or empty criterion
        /// is skipped, so with no names given every person matches, and a given criterion of "ann"
        /// matches a given name of "Joanne".
        /// </summary>
        bool
        CompareCriteria(IPerson p)
        {
            if (m_given != null && m_given.Length > 0)
            {
                this.str = p.Name.GivenName.ToLower();
                if (!this.str.Contains(this.m_given))
                    return false;
            }
            if (m_surname != null && m_surname.Length > 0)
            {
                this.str = p.Name.FamilyName.ToLower();
                if (!this.str.Contains(this.m_surname))
                    return false;
            }
            return true;
        }
        public GenapiReturnCode
        performSearch(ref IDataService dataService, string searchXML)
        {
            CGxmlDocument Xdoc = new CGxmlDocument();
            Xdoc.LoadXml(searchXML);
            m_searchEx = new CGpersonExtract();
            // Criteria are cleared first so a name missing from this request does not carry over
            // from the previous search.
            m_given = m_surname = null;
            m_searchEx.excerpt(Xdoc);
            // examine name
            XmlElement name = m_searchEx.m_name["given"];
            XmlNode child;
            if (name != null)
            {
                child = name.FirstChild;
                if (child != null)
                    m_given = child.Value.ToLower();
            }
            name = m_searchEx.m_name["family"];
            if (name != null)
            {
                child = name.FirstChild;
                if (child != null)
                    m_surname = child.Value.ToLower();
            }
            if (m_deb != null)
            {
                m_deb.Write("\tCGsearch/performSearch looking for \"{0}\" \"{1}\"", m_given, m_surname);
                m_deb.Flush();
            }

            this.m_searchIter = dataService.People.FindAll(this.CompareCriteria).GetEnumerator();
            return GenapiReturnCode.D4OK;
        }
        public GenapiReturnCode
        getFirstMatch(out IPerson sp)
        {
            m_searchIter.Reset();
            return getNextMatch(out sp);
        }
        /// <summary>
        /// Returns r4eof with a null person once the matches run out; otherwise it returns D4OK and
        /// the next matching person.
        /// </summary>
        public GenapiReturnCode
        getNextMatch(out IPerson sp)
        {
            if (!m_searchIter.MoveNext())
            {
                sp = null;
                return GenapiReturnCode.r4eof;
            }
            sp = (IPerson)m_searchIter.Current;
            return GenapiReturnCode.D4OK;
        }
    }
}
