/*
 * Collects the source citations attached to a person's facts and returns them one at a time as XML
 * replies. getCitations fills a queue with one CGcitation per citation, taken from every fact of
 * the person or from one fact ID, falling back to the person's relationships when the person has
 * no fact with that ID. It then sets the cursor on the first entry and formats it. getNextCitation
 * advances the cursor, and the five-argument formatCitation finds one citation ID, rebuilding the
 * list when the person or fact differs from the cached one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Xml;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    /*********  internal classes *******/

    class CGcitation
    {
        /// <summary>
        /// One entry per queued citation: the citation itself, the ID, type text and type ID of the
        /// fact it was found on, and the relationship ID passed to queueCit.
        /// </summary>
        public ICitation m_cit;
        public FactID m_factID;
        public string m_factDesc;
        public FactTypeID m_factType;
        public RelationshipID m_relID;

        public CGcitation()
        {
        }
    }
    class CGsourceCitations
    {
        /// <summary>
        /// Queue of CGcitation entries for the cached person and fact; it is enumerated but never
        /// dequeued, so entries stay in place and the cursor can be reset and rescanned. It starts
        /// null, so getCitations must run before getNextCitation.
        /// </summary>
        public Queue m_citations;
        /// <summary>
        /// Cursor into m_citations; null when the last getCitations found no citations.
        /// </summary>
        public IEnumerator m_citaIter;
        /// <summary>
        /// Person and fact whose citations are held in m_citations; the five-argument
        /// formatCitation compares against these to decide whether to rebuild the list. A fact ID
        /// of 0 stands for all facts of the person.
        /// </summary>
        PersonID m_personID;
        FactID m_factID;
        public RelationshipID m_relID;

        public StreamWriter m_deb;

        public CGsourceCitations()
        {
            m_citations = null;
            m_personID = 0;
            m_factID = 0;
            m_deb = null;
            m_relID = 0;
        }
        /// <summary>
        /// Moves the cursor back before the first entry, so the following MoveNext lands on the
        /// first citation.
        /// </summary>
        void
        initCit()
        {
            m_citaIter.Reset();
        }
        /// <summary>
        /// Appends one entry per citation of the fact, in the order GetAll returns them. The fact
        /// must also implement ICitationContainer, or the cast throws InvalidCastException. The
        /// queue passed by reference is added to, not replaced.
        /// </summary>
        public void
        queueCit(IFact fact, RelationshipID relID, ref Queue queue)
        {
            IList<ICitation> citations = ((ICitationContainer)fact).Citations.GetAll();

            CGcitation cit;
            foreach (ICitation iCit in citations)
            {
                cit = new CGcitation();
                cit.m_cit = iCit;
                cit.m_factID = fact.ID;
                cit.m_factDesc = fact.Type.ToString();
                cit.m_factType = fact.Type.ID;
                cit.m_relID = relID;

                queue.Enqueue(cit);
            }
        }
        /* get all citations for this fact via fact.Citations.GetAll()
         *  if fact not specified, cycle thorugh all facts
         *
         *  capture first and make it current
         */
        public GenapiReturnCode
        getCitations(IPerson p, FactID factID, RelationshipID relID,
                                out CGxmlDocument citXMLdoc)
        {
            // A fresh queue on each call discards the previously collected citations, and the old
            // cursor with them.
            m_citations = new Queue();
            m_personID = p.ID;
            m_factID = factID;
            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/getCitations m_personID = {0}, m_factID = {1}\n",
                             m_personID, m_factID);
                m_deb.Flush();
            }
            // Fact ID 0 collects the citations from every fact of the person.
            if (factID == 0)
            {
                foreach (IFact fact in p.Facts.GetAll())
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tFound fact {1} {0}\n",
                                fact.ToString(), fact.Type.ToString());
                        m_deb.Flush();
                    }
                    queueCit(fact, relID, ref m_citations);
                }
            }
            else
            {
                IFact fact = p.Facts.Get(factID);
                if (fact != null)
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tFound fact {1} {0}\n",
                                fact.ToString(), fact.Type.ToString());
                        m_deb.Flush();
                    }
                    queueCit(fact, relID, ref m_citations);
                }
                else
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tDid not find fact; searching relationships\n");
                        m_deb.Flush();
                    }
                    // The fact ID is not on the person, so the person's relationships are
                    // searched; the first relationship with a fact of this ID supplies its
                    // citations and the loop stops. If none has it, the queue stays empty.
                    IList<IRelationship> rellist = p.GetRelationships(false);
                    foreach (IRelationship rel in rellist)
                    {
                        fact = rel.Facts.Get(factID);
                        if (fact != null)
                        {
                            queueCit(fact, relID, ref m_citations);
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\tFound relationship {0} fact {1}\n",
                                        rel.ID, fact.ID);
                                m_deb.Flush();
                            }
                            break;
                        }
                        else
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\tDid not find relationship fact {0}\n",
                                        factID);
                                m_deb.Flush();
                            }
                        }
                    }
                }
            }

            // With no entries the cursor is set to null; getNextCitation then returns the empty
            // reply through its Count check, without touching the cursor.
            if (m_citations.Count > 0)
            {
                m_citaIter = m_citations.GetEnumerator();
                initCit();
            }
            else
                m_citaIter = null;
            // Formats the first citation, or returns r4after with an empty reply when there are
            // none.
            return getNextCitation(out citXMLdoc);
        }
        /* get next citation; format and make current
        */
        public GenapiReturnCode
        getNextCitation(out CGxmlDocument citXMLdoc)
        {
            // Count is tested first so that a null cursor from an empty list is never
            // dereferenced. When the list is exhausted the caller gets r4after and a reply from
            // makeZeroReply rather than null.
            if (m_citations.Count == 0 || !this.m_citaIter.MoveNext())
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/getNextCitation No more citations\n");
                    m_deb.Flush();
                }
                citXMLdoc = new CGxmlDocument();
                citXMLdoc.makeZeroReply();
                return GenapiReturnCode.r4after;
            }
            CGcitation cit = (CGcitation)m_citaIter.Current;
            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/getNextCitation got citation ID {0} for factID {1}\n",
                                cit.m_cit.ID, cit.m_factID);
                m_deb.Flush();
            }

            // Formats the entry the cursor now rests on; the cursor stays there, so the next call
            // moves on to the following entry.
            return formatCitation(ref cit, out citXMLdoc);
        }
        /* format current citation
         */
        public GenapiReturnCode
        formatCitation(IPerson p, FactID factID, RelationshipID relID,
                        SourceID citID, out CGxmlDocument citXMLdoc)
        {
            // Looks up one citation by ID and formats it, leaving the cursor on it so
            // getNextCitation continues from the entry after it. The list is rebuilt only when the
            // person or fact ID differs from the cached pair; a different relID alone reuses the
            // existing entries.
            bool found = false;
            CGcitation cit = null;

            if (factID != m_factID || p.ID != m_personID) // get this fact's citations
            {
                // Rebuilding also moves the cursor onto the first citation; the reply it produces
                // is overwritten on every path below, so the call serves only to fill the list and
                // place the cursor.
                getCitations(p, factID, relID, out citXMLdoc);
            }
            /***********    iterate this citation  */

            if (m_citaIter == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation m_citaIter is null\n");
                    m_deb.Flush();
                }
                citXMLdoc = null;
                return GenapiReturnCode.r4after;
            }

            // Current throws InvalidOperationException when the cursor sits before the first entry
            // or past the last, for example after the list was walked to its end; that case falls
            // through to a full scan.
            try
            {
                cit = (CGcitation)m_citaIter.Current;
            }
            catch (InvalidOperationException)
            {
                m_citaIter.Reset();
                cit = null;
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation caught\n");
                    m_deb.Flush();
                }
            }
            // Fast path: if the cursor already rests on the wanted ID, as it does right after a
            // rebuild when citID is the first citation, no scan is needed. Otherwise the list is
            // scanned from the start and the loop stops at the first matching ID.
            if (cit == null || cit.m_cit.ID != citID)
            {
                m_citaIter.Reset();
                while (m_citaIter.MoveNext())
                {
                    cit = (CGcitation)m_citaIter.Current;
                    if (cit == null)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCGsourceCitations/formatCitation cit is null\n");
                            m_deb.Flush();
                        }
                        citXMLdoc = null;
                        return GenapiReturnCode.r4after;
                    }
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGsourceCitations/formatCitation comparing cit.m_cit.ID {0} to citID {1}\n",
                            cit.m_cit.ID, citID);
                        m_deb.Flush();
                    }
                    if (cit.m_cit.ID == citID)
                    {
                        found = true;
                        break;
                    }
                }
            }
            else if (cit.m_cit.ID == citID)
                found = true;

            // Not found only after a full scan, which leaves the cursor past the end, so a later
            // getNextCitation also reports r4after.
            if (!found)
            {
                citXMLdoc = null;
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation no match found\n");
                    m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
            }

            if (m_deb != null)
            {
                m_deb.Write( "\tCGsourceCitations/formatCitation got citation ID {0} factID {1}\n",
                                        cit.m_cit.ID, cit.m_factID);
                m_deb.Flush();
            }

            return formatCitation(ref cit, out citXMLdoc);
        }
        /// <summary>
        /// Builds the reply for one entry: under the element returned by makeIDreply it adds an
        /// event carrying the fact ID, an optional type with the fact type ID and text, and a
        /// citation element holding the formatted text, optional text and detail, and the master
        /// source. The person ID written is the cached m_personID, not a value stored in the entry.
        /// </summary>
        public GenapiReturnCode
        formatCitation(ref CGcitation cit, out CGxmlDocument citXMLdoc)
        {
            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/formatCitation[2]\n");
                m_deb.Flush();
            }
            // A null entry yields r4after with a null document, unlike the empty reply from
            // getNextCitation; callers must handle both.
            if (cit == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation[2] cit is null\n");
                    m_deb.Flush();
                }
                citXMLdoc = null;
                return GenapiReturnCode.r4after;
            }

            // For example, fact 12 with citation 40 whose master source has only a title gives an
            // event with id 12, its type, then a citation with id 40 holding formatted and a
            // source with a title and an empty publish.
            citXMLdoc = new CGxmlDocument();
            XmlElement person1 = citXMLdoc.makeIDreply((int)m_personID);
            XmlElement citationEle = citXMLdoc.CreateElement("event");
            citationEle.SetAttribute("id", cit.m_factID.ToString());
            person1.AppendChild(citationEle);
            if (cit.m_factDesc != null)
            {
                XmlElement factTypeEle = citXMLdoc.CreateElement("type");
                factTypeEle.SetAttribute("val", cit.m_factType.ToString());
                XmlText typeEleTxtNode = citXMLdoc.CreateTextNode(cit.m_factDesc);
                factTypeEle.AppendChild(typeEleTxtNode);
                citationEle.AppendChild(factTypeEle);
            }
            XmlElement citationActual = citXMLdoc.CreateElement("citation");
            citationActual.SetAttribute("id", cit.m_cit.ID.ToString());
            citationEle.AppendChild(citationActual);
            XmlElement formatted = citXMLdoc.CreateElement("formatted");
            XmlText formattedTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.ToString());
            formatted.AppendChild(formattedTxtNode);
            citationActual.AppendChild(formatted);

            // Each optional value that is null leaves its element out entirely; an empty string
            // still produces an element with empty text.
            if (cit.m_cit.CitationText != null)
            {
                XmlElement text = citXMLdoc.CreateElement("text");
                XmlText textTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.CitationText);
                text.AppendChild(textTxtNode);
                citationActual.AppendChild(text);
            }

            if (cit.m_cit.Location != null)
            {
                XmlElement detail = citXMLdoc.CreateElement("detail");
                XmlText detailTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Location);
                detail.AppendChild(detailTxtNode);
                citationActual.AppendChild(detail);
            }

            // Source details appear only when the citation has a master source, and then the
            // source id attribute is always written.
            if (cit.m_cit.Master != null)
            {
                XmlElement sourceEle = citXMLdoc.CreateElement("source");
                sourceEle.SetAttribute("id", cit.m_cit.Master.ID.ToString());
                citationActual.AppendChild(sourceEle);

                if (cit.m_cit.Master.Author != null)
                {
                    XmlElement authorEle = citXMLdoc.CreateElement("author");
                    XmlText authorTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Author);
                    authorEle.AppendChild(authorTxtNode);
                    sourceEle.AppendChild(authorEle);
                }
                if (cit.m_cit.Master.Title != null)
                {
                    XmlElement titleEle = citXMLdoc.CreateElement("title");
                    XmlText titleTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Title);
                    titleEle.AppendChild(titleTxtNode);
                    sourceEle.AppendChild(titleEle);
                }
                if (cit.m_cit.Master.Comment != null)
                {
                    XmlElement commentEle = citXMLdoc.CreateElement("comment");
                    XmlText commentTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Comment);
                    commentEle.AppendChild(commentTxtNode);
                    sourceEle.AppendChild(commentEle);
                }
                if (cit.m_cit.Master.CallNumber != null)
                {
                    XmlElement callEle = citXMLdoc.CreateElement("call_no");
                    XmlText callTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.CallNumber);
                    callEle.AppendChild(callTxtNode);
                    sourceEle.AppendChild(callEle);
                }
                // publish is always added under source, even when publisher name, date and
                // location are all null, so it may be empty.
                XmlElement publish = citXMLdoc.CreateElement("publish");
                sourceEle.AppendChild(publish);

                if (cit.m_cit.Master.PublisherName != null)
                {
                    XmlElement pubEle = citXMLdoc.CreateElement("publisher");
                    XmlText pubTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublisherName);
                    pubEle.AppendChild(pubTxtNode);
                    publish.AppendChild(pubEle);
                }
                if (cit.m_cit.Master.PublishDate != null)
                {
                    XmlElement dateEle = citXMLdoc.CreateElement("date");
                    XmlText dateTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublishDate);
                    dateEle.AppendChild(dateTxtNode);
                    publish.AppendChild(dateEle);
                }
                if (cit.m_cit.Master.PublisherLocation != null)
                {
                    XmlElement locationEle = citXMLdoc.CreateElement("location");
                    XmlText locationTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublisherLocation);
                    locationEle.AppendChild(locationTxtNode);
                    publish.AppendChild(locationEle);
                }
                // Repository contact fields follow the same null rule, nested under a repository
                // element that carries the repository ID.
                if (cit.m_cit.Master.Repository != null)
                {
                    XmlElement repository = citXMLdoc.CreateElement("repository");
                    repository.SetAttribute("id", cit.m_cit.Master.Repository.ID.ToString());
                    sourceEle.AppendChild(repository);

                    if (cit.m_cit.Master.Repository.Address != null)
                    {
                        XmlElement addrEle = citXMLdoc.CreateElement("address");
                        XmlText addrTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Address);
                        addrEle.AppendChild(addrTxtNode);
                        repository.AppendChild(addrEle);
                    }
                    if (cit.m_cit.Master.Repository.Email != null)
                    {
                        XmlElement emailEle = citXMLdoc.CreateElement("email");
                        XmlText emailTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Email);
                        emailEle.AppendChild(emailTxtNode);
                        repository.AppendChild(emailEle);
                    }
                    if (cit.m_cit.Master.Repository.Name != null)
                    {
                        XmlElement nameEle = citXMLdoc.CreateElement("name");
                        XmlText nameTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Name);
                        nameEle.AppendChild(nameTxtNode);
                        repository.AppendChild(nameEle);
                    }
                    if (cit.m_cit.Master.Repository.Phone != null)
                    {
                        XmlElement phoneEle = citXMLdoc.CreateElement("phone");
                        XmlText phoneTxtNode = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Phone);
                        phoneEle.AppendChild(phoneTxtNode);
                        repository.AppendChild(phoneEle);
                    }
                }
            }

            return GenapiReturnCode.D4OK;
        }
    }
}
