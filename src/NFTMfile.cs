/*
 * Answers numbered function codes from a caller by reading a family tree data file through
 * ExternalAccess.GetDataService and replying with XML strings. genapiX is the single dispatch
 * point. Until openFile has succeeded and set m_bOpen, it refuses every code except a handful.
 * Otherwise it parses the request XML with the pull helpers and routes each code to a person
 * lookup, a get/getn cursor pair, the alphabetical index, the search helper, or the note and
 * citation helpers. State kept between calls drives the results: m_person holds the last person
 * fetched, m_fileMode decides whether getn_pe walks a child list or the alphabetical index, and
 * the three CGpersonExtract objects hold one person's excerpt so a first call followed by next
 * calls steps through it in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MyFamily.Shared.Interfaces;
using System.Xml;
using System.IO;



namespace NFTMfile
{
    /// <summary>
    /// One instance wraps at most one open data file, together with the cursors that the caller's
    /// first and next requests advance across separate genapiX calls.
    /// </summary>
    public class CFTMfile
    {
        /// <summary>
        /// openFile sets this before creating the service and clears it to null when creation
        /// fails. GENIMP_CLOSE also clears it. openFile compares it with the requested name to
        /// decide whether a new data service must be created.
        /// </summary>
        public string m_fileName;   //The FTM data file name
        /// <summary>
        /// openFile disposes and replaces this when it opens a different name. GENIMP_CLOSE
        /// disposes it and sets it to null.
        /// </summary>
        public IDataService m_dataService;  //  The FTM data file
        /// <summary>
        /// openFile sets this to -1. defaultIndiv treats any negative value as "not chosen yet" and
        /// replaces it with the first person the service enumerates.
        /// </summary>
        public PersonID m_HomePerson;       //Home person identifier for the data file

        /// <summary>
        /// Event cursor for one person. get_ev compares the requested id with m_id to choose
        /// between fetching a fresh excerpt and rewinding the cached one. openFile resets m_id to
        /// 0.
        /// </summary>
        public CGpersonExtract m_extract_ev;
        /// <summary>
        /// Parent cursor, used by get_parents and getn_parents in the same first/next pattern as
        /// the event cursor.
        /// </summary>
        public CGpersonExtract m_extract_par;
        /// <summary>
        /// Child cursor, filled by get_pef and walked by getn_pe while m_fileMode is NORMAL.
        /// </summary>
        public CGpersonExtract m_extract_chi;

        /// <summary>
        /// Checked at the top of genapiX. Only openFile sets it to true, and GENIMP_CLOSE or a
        /// fresh openFile attempt set it back to false.
        /// </summary>
        private bool m_bOpen;                   //true if the data file is open
        /// <summary>
        /// Holds the result set of the last GENIMP_QUERY, which GET_MATCH and GETN_MATCH then read
        /// from.
        /// </summary>
        private CGsearch m_search;
        /// <summary>
        /// Rebuilt on every successful openFile from the whole People collection, and null before
        /// the first open. The open check in genapiX therefore guards every code that touches it.
        /// </summary>
        private CGalphaIndex m_alphaIndex;
        /// <summary>
        /// Chooses what GETN_PE returns and what CURR_KEY reports. GET_PEP, get_pef, getn_parents
        /// and SET_KEY switch it; the GETF codes and SET_KEY can set ALPHA.
        /// </summary>
        private GenapiFileMode m_fileMode;
        /// <summary>
        /// Created once in the constructor. It keeps the citation cursor that get_fo starts and
        /// getn_fo advances.
        /// </summary>
        private CGsourceCitations m_cita;


        /// <summary>
        /// CHILD and NORMAL share the value 0, so any comparison with NORMAL also matches CHILD. A
        /// mode check therefore only ever distinguishes this value from ALPHA.
        /// </summary>
        public enum GenapiFileMode
        {
            NORMAL = 0,
            CHILD = 0,
            ALPHA
        }
        /// <summary>
        /// Trace writer; null turns tracing off. Each write is followed by Flush, so the file stays
        /// complete up to the last call even if the process stops.
        /// </summary>
        public System.IO.StreamWriter m_deb;

        /// <summary>
        /// The last person fetched. Most lookups overwrite it, and get_fo reuses it when the next
        /// request names the same id.
        /// </summary>
        private IPerson m_person;
        /// <summary>
        /// Set to People.Count when a file opens. TOT_INDIV and LAST_PIN count People again on each
        /// call instead of reading this.
        /// </summary>
        private int m_totPersons;   //cache transient data
        /// <summary>
        /// get_fo and the citation codes compare this with FTM2008_SE_P. At or below that value
        /// they answer with a zero reply and r4after.
        /// </summary>
        public FTM_VER_ENUM m_FTM_ver;

        /// <summary>
        /// Tags the three extractors "ev", "par" and "chi" and creates the search and citation
        /// helpers. The alphabetical index waits for openFile because it is built from the data
        /// service.
        /// </summary>
        public CFTMfile()
        {
            m_extract_ev = new CGpersonExtract();
            m_extract_ev.m_type = "ev";

            m_extract_par = new CGpersonExtract();
            m_extract_par.m_type = "par";

            m_extract_chi = new CGpersonExtract();
            m_extract_chi.m_type = "chi";

            m_bOpen = false;
            m_search = new CGsearch();
            m_cita = new CGsourceCitations();
            m_HomePerson = default(PersonID);
            m_deb = null;
            m_fileName = null;

            m_totPersons = 0;
        }

        /// <summary>
        /// Dispatches one request. func is cast to GenapiFunctionCodes, and bufin is the request
        /// XML. The result is D4OK unless a case sets another code. For example, GET_EV with bufin
        /// &lt;persons&gt;&lt;person id="5"/&gt;&lt;/persons&gt; has pull return 5, get_ev(5) fetch
        /// and excerpt person 5, and bufout receive the first event's XML.
        /// </summary>
        public GenapiReturnCode genapiX(int func,          //Genimp function to perform
    string bufin,						//Input parameter XML string
    out string bufout)					//Return XML string
        {
            GenapiReturnCode errCode = GenapiReturnCode.D4OK;
            PersonID id;
            CGxmlDocument xd;

            string msg;

            string eventType;
            FactID factID;
            RelationshipID relID;
            FACT_REL_ENUM factRel = FACT_REL_ENUM.UNDEFINED;

            // Cases that build no reply leave this text in place, so SKIP, GO_REC, SET_KEY,
            // GENIMP_QUERY and the unimplemented codes all answer "Done".
            bufout = "Done";

            // most functions return an error if no data file is open
            switch ((GenapiFunctionCodes)func)
            {
                // These five codes are the only ones that run without an open file. Opening,
                // tracing, callbacks and the open query must work before a file exists.
                case GenapiFunctionCodes.GENIMP_OPEN:
                case GenapiFunctionCodes.DEFINE_CALLBACKS:
                case GenapiFunctionCodes.GENIMP_START_TRACE:	//Start debugging                                
                case GenapiFunctionCodes.PROGRESS_CALLBACK:
                case GenapiFunctionCodes.IS_OPEN:
                    break;
                default:
                    if (!m_bOpen)  //If data file is not yet open, return an error.
                    {
                        // r4after is the general failure code that this class returns when a
                        // request cannot be answered.
                        return GenapiReturnCode.r4after;
                    }
                    break;
            }

            switch ((GenapiFunctionCodes)func)
            {
                case GenapiFunctionCodes.GENIMP_OPEN:	//Open data file							
                    if (m_deb != null)
                    {
                        m_deb.Write("GENIMP_OPEN {0}\n", bufin);
                        m_deb.Flush();
                    }
                    //Pass the trace pointer to all constructors				
                    m_extract_ev.m_deb = m_extract_par.m_deb = m_extract_chi.m_deb = m_deb;
                    // The trace writer is handed to the helpers at open time, so a writer set
                    // before GENIMP_OPEN reaches them. openFile passes it on to the new
                    // alphabetical index.
                    m_cita.m_deb = m_search.m_deb = m_deb;

                    // On failure bufout carries the exception description built by openFile, and
                    // the code is GEN_UW_FILE_NOPEN.
                    errCode = (openFile(bufin, out bufout)) ? GenapiReturnCode.D4OK : GenapiReturnCode.GEN_UW_FILE_NOPEN;

                    break;

                case GenapiFunctionCodes.GENIMP_CLOSE:	//Close data file
                    if (m_deb != null)
                    {
                        m_deb.Write("GENIMP_CLOSE {0} ", bufin);

                        m_deb.Write("File {0}\n", m_dataService.FileName);

                        m_deb.Flush();
                    }
                    if (!m_bOpen)  //If data file is not yet open, return OK.
                    {
                        errCode = GenapiReturnCode.D4OK;
                    }
                    else
                    {
                        // Explicitly force the application to close any redundant copy of the FTM data file
                        m_dataService.Dispose();
                        // Dropping the reference and forcing a collection after Dispose supports
                        // the existing goal of releasing every handle on the data file before the
                        // caller continues.
                        m_dataService = null;
                        GC.Collect();

                        // Clearing the name makes a later GENIMP_OPEN of the same path take the
                        // full reload branch in openFile instead of reusing a service.
                        m_bOpen = false;
                        m_fileName = null;
                        errCode = GenapiReturnCode.D4OK;
                    }
                    break;


                case GenapiFunctionCodes.IS_OPEN:
                    // Only reports state; it changes nothing and leaves bufout as "Done".
                    errCode = (m_bOpen) ? GenapiReturnCode.D4OK : GenapiReturnCode.GEN_UW_FILE_NOPEN;
                    break;


                case GenapiFunctionCodes.GET_PEP:	//Get person file index
                    // pull reads the id attribute from <persons><person> or a root <person>, and
                    // returns 0 when either is missing.
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("GET_PEP id = {0}  Setting file mode to NORMAL\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // get_pep replaces m_person with this person and builds the full person XML.
                    errCode = get_pep(id, out xd);
                    // Selecting NORMAL makes a following GETN_PE walk m_extract_chi rather than
                    // the alphabetical index.
                    m_fileMode = GenapiFileMode.NORMAL;

                    // get_pep hands back a null document for id 0. In that case bufout stays
                    // "Done".
                    if (xd != null)
                        bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GETR_PE:	//Get person by recno
                    // The recno attribute is read through pull, so it comes back as a PersonID and
                    // is cast to int here.
                    int rec = (int)pull(bufin, "recno");

                    if (m_deb != null)
                    {
                        m_deb.Write("GETR_PE recno = {0}\n", rec);
                        m_deb.Flush();
                    }
                    // getr_pe positions the alphabetical index at that record and returns the
                    // person there in m_person.
                    errCode = m_alphaIndex.getr_pe(rec, out m_person);
                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        // Copying m_cur into the mapper makes the reply carry the index position
                        // the caller can send back later.
                        map.m_recno = m_alphaIndex.m_cur;
                        errCode = map.getPerson(m_person, out xd);
                    }
                    else
                    {
                        xd = new CGxmlDocument();
                        // A zero reply gives the caller well-formed XML even when no person was
                        // found.
                        xd.makeZeroReply();
                    }
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GET_PEM:	//Get person mother
                    // pullParentID scans the request's <parent> elements for one whose <gender>
                    // text is exactly "female", and returns its id attribute.
                    id = pullParentID(bufin, "female");
                    if (m_deb != null)
                    {
                        m_deb.Write("GET_PEM id = {0}\n", id);
                        m_deb.Flush();
                    }

                    // 0 means the request had no parent element with a matching gender and id.
                    if (id == 0)
                    {
                        errCode = GenapiReturnCode.r4after;
                        xd = new CGxmlDocument();
                        xd.makeZeroReply();
                    }
                    else
                    {
                        // get_pef loads that person's child excerpt and returns the first child.
                        // Later GETN_PE calls continue through the same children.
                        errCode = get_pef(id, out xd);
                    }
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GET_PEF:	//Get person father
                    // Same parent lookup as GET_PEM, here matching the gender text "male".
                    id = pullParentID(bufin, "male");
                    if (m_deb != null)
                    {
                        m_deb.Write("GET_PEF id = {0}\n", id);
                        m_deb.Flush();
                    }

                    if (id == 0)
                    {
                        errCode = GenapiReturnCode.r4after;
                        xd = new CGxmlDocument();
                        xd.makeZeroReply();
                    }
                    else
                    {
                        errCode = get_pef(id, out xd);
                    }
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GETN_PE:	//Get next person
                    if (m_deb != null)
                    {
                        m_deb.Write("GETN_PE\n");
                        m_deb.Flush();
                    }
                    // getn_pe returns either the next child or the next alphabetical entry,
                    // depending on m_fileMode.
                    errCode = getn_pe(out xd);
                    if (m_deb != null)
                    {
                        m_deb.Write("\tret = {0}\n", errCode);
                        m_deb.Flush();
                    }
                    bufout = xd.InnerXml;
                    break;


                case GenapiFunctionCodes.GET_EV:	//Get Events
                    // GET_EV starts the event walk for a person; GETN_EV continues it.
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("GET_EV id = {0}\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // get_ev reuses the cached excerpt when the id matches the last one, and only
                    // rewinds its cursors.
                    errCode = get_ev(id, out xd);

                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GETN_EV:	//Next Event
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("GETN_EV id = {0}\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // The next event comes from m_extract_ev's own cursor, so GET_EV must have
                    // been called for this person first.
                    errCode = getn_ev(id, out xd);

                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GET_PARENTS:	//Get person parents
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("GET_PARENTS id = {0}\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // Parents follow the same first/next pattern as events, using m_extract_par.
                    errCode = get_parents(id, out xd);

                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GETN_PARENTS:	//Next Parents
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("GETN_PARENTS id = {0}\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // Each call returns the full person XML of the next parent in the cached
                    // excerpt.
                    errCode = getn_parents(id, out xd);

                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.DEFAULT_INDIV:	//Get default individual					
                    if (m_deb != null)
                    {
                        m_deb.Write("DEFAULT_INDIV\n");
                        m_deb.Flush();
                    }
                    // Returns the home person when one is set, and otherwise picks and remembers
                    // the first person the service lists.
                    errCode = defaultIndiv(out xd);
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.PHOTO_NAME:	//Photo name
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("PHOTO_NAME id = {0}\n", id);
                        m_deb.Flush();
                    }

                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;
                    // The reply names the file of the person's photo, or of the first media item
                    // when no photo is set.
                    errCode = get_photo(id, out xd);
                    bufout = xd.InnerXml;
                    break;

                // Both codes get the same reply. Its notes element carries a length attribute, so
                // a caller asking only for the length reads it from there.
                case GenapiFunctionCodes.MEMO_IN_EV:
                case GenapiFunctionCodes.MEMO_LEN_EV:
                    if (m_deb != null)
                    {
                        m_deb.Write("MEMO_IN_EV We're in!\n");
                        m_deb.Flush();
                    }
                    id = pull(bufin, "id");

                    // Reads <person><event id=...> along with an optional nested <relationship
                    // id=...> and <type> text. relID is read here but not passed on.
                    factID = pullFactRelID(bufin, out relID, out eventType);

                    // Only the exact type text "relationship" searches relationships by id. Any
                    // other text, including none, searches facts first.
                    if (eventType == "relationship")
                        factRel = FACT_REL_ENUM.RELATIONSHIP;
                    else
                        factRel = FACT_REL_ENUM.FACT;

                    if (m_deb != null)
                    {
                        m_deb.Write("MEMO_IN_EV id = {0}, factID = {1} relID = {2} eventType = {3}\n", id, factID, relID, eventType);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // An event id of 0 falls back to the person's own notes. For example, <person
                    // id="5"/> with no <event> gets person 5's memo.
                    if (factID == 0)
                        errCode = get_memo(id, out xd);
                    else
                        errCode = get_memo_ev(id, factID, out xd, factRel);

                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.MEMO_IN:	//Individual memo Individual person
                    id = pull(bufin, "id");

                    if (m_deb != null)
                    {
                        m_deb.Write("MEMO_IN id = {0}\n", id);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;
                    // Reply shape: <person id><notes length="n">text</notes></person> under the
                    // header that writeHeader writes.
                    errCode = get_memo(id, out xd);
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.MEMO_LEN:	//Individual memo length  Person

                    id = pull(bufin, "id");
                    if (m_deb != null)
                    {
                        m_deb.Write("MEMO_LEN id = {0}\n", id);
                        m_deb.Flush();
                    }

                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;

                    // The same reply as MEMO_IN. The caller takes the length attribute of the
                    // notes element.
                    errCode = get_memo(id, out xd);
                    bufout = xd.InnerXml;
                    break;

                // Both codes answer People.Count at call time. With 250 people the reply holds
                // <total>250</total>.
                case GenapiFunctionCodes.TOT_INDIV:	//Total individuals
                case GenapiFunctionCodes.LAST_PIN:	//Last person index
                    if (m_deb != null)
                    {
                        m_deb.Write("LAST_PIN/TOT_INDIV\n");
                        m_deb.Flush();
                    }

                    xd = new CGxmlDocument();
                    // writeHeader returns the element that the reply's content elements are
                    // appended under.
                    XmlElement totalRoot = xd.writeHeader();
                    XmlElement el = xd.CreateElement("total");
                    XmlText txt = xd.CreateTextNode(Convert.ToString(m_dataService.People.Count));
                    el.AppendChild(txt);
                    totalRoot.AppendChild(el);
                    if (xd.InnerXml != null)
                    {
                        bufout = xd.InnerXml;
                    }
                    else
                    {
                        bufout = "";
                    }
                    break;



                case GenapiFunctionCodes.GENIMP_QUERY:	//Query database						
                    if (m_deb != null)
                    {
                        m_deb.Write("GENIMP_QUERY {0}\n", bufin);
                        m_deb.Flush();
                    }

                    // The data service is passed by ref together with the raw request XML. The
                    // matches stay inside m_search for GET_MATCH and GETN_MATCH, and bufout stays
                    // "Done".
                    errCode = m_search.performSearch(ref m_dataService, bufin);
                    break;

                case GenapiFunctionCodes.GET_MATCH:	//Get first match
                    if (m_deb != null)
                    {
                        m_deb.Write("GET_MATCH\n");
                        m_deb.Flush();
                    }
                    // Restarts at the first match of the last query. When the code is not D4OK,
                    // bufout stays "Done".
                    errCode = m_search.getFirstMatch(out m_person);

                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        errCode = map.getPerson(m_person, out xd);
                        bufout = xd.InnerXml;
                    }
                    if (m_deb != null)
                    {
                        // The format places the return code before the reply text.
                        m_deb.Write("\tOut: {1} {0}\n", bufout, errCode.ToString());
                        m_deb.Flush();
                    }
                    break;

                case GenapiFunctionCodes.GETN_MATCH:	//Get next match
                    if (m_deb != null)
                    {
                        m_deb.Write("GETN_MATCH\n");
                        m_deb.Flush();
                    }
                    // Advances through the same result set that GET_MATCH started.
                    errCode = m_search.getNextMatch(out m_person);

                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        errCode = map.getPerson(m_person, out xd);
                        bufout = xd.InnerXml;
                    }
                    if (m_deb != null)
                    {
                        m_deb.Write("\tOut: {1} {0}\n", bufout, errCode.ToString());
                        m_deb.Flush();
                    }
                    break;

                case GenapiFunctionCodes.GETC_PE:	//Get current person in sorted order
                    if (m_deb != null)
                    {
                        m_deb.Write("GETC_PE m_alphaIndex.m_cur = {0}\n", m_alphaIndex.m_cur);
                        m_deb.Flush();
                    }
                    // Re-reads the person at the index's current position without moving it.
                    errCode = m_alphaIndex.getCurrent(out m_person);
                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        map.m_recno = m_alphaIndex.m_cur;
                        errCode = map.getPerson(m_person, out xd);
                    }
                    else
                    {
                        xd = new CGxmlDocument();
                        xd.makeZeroReply();
                    }
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.IS_CURRENT_PE:	//Check current person
                    // The id is read only for the trace. This code answers D4OK whatever the id.
                    id = pull(bufin, "id");
                    if (m_deb != null)
                    {
                        m_deb.Write("IS_CURRENT_PE id = {0}\n", id);
                        m_deb.Flush();
                    }
                    errCode = GenapiReturnCode.D4OK;
                    break;

                // All three codes restart the alphabetical index at its first entry. They also
                // switch to ALPHA, so later GETN_PE calls walk the index forward from there.
                case GenapiFunctionCodes.GET_FIRST_SURNAME:	//Get first surname
                case GenapiFunctionCodes.GETF_PEP:	//Get first in sorted order
                case GenapiFunctionCodes.GETF_PEN:	//Get first in sorted order

                    if (m_deb != null)
                    {
                        // Only the trace text differs between the three codes.
                        switch ((GenapiFunctionCodes)func)
                        {
                            case GenapiFunctionCodes.GET_FIRST_SURNAME:
                                m_deb.Write("GET_FIRST_SURNAME\n");
                                break;
                            case GenapiFunctionCodes.GETF_PEN:
                                m_deb.Write("GETF_PEN\n");
                                break;
                            case GenapiFunctionCodes.GETF_PEP:
                                m_deb.Write("GETF_PEP\n");
                                break;
                        }
                        m_deb.Write("\tCFTMfile/genapiX Setting m_fileMode to ALPHA\n");
                        m_deb.Flush();
                    }

                    CGperson map0 = new CGperson();
                    errCode = m_alphaIndex.getFirst(out m_person);
                    // ALPHA is set even when getFirst fails, so the mode follows the request and
                    // not its outcome.
                    m_fileMode = GenapiFileMode.ALPHA;
                    // The record number is taken from m_cur before the result is checked.
                    map0.m_recno = m_alphaIndex.m_cur;
                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        // errCode keeps the getFirst result for the reply code.
                        map0.getPerson(m_person, out xd);
                    }
                    else
                    {
                        xd = new CGxmlDocument();
                        xd.makeZeroReply();
                    }
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.SKIP:	//Skip in surname index
                    // pullSkip reads a signed integer from <persons><skip>, and returns 0 when the
                    // element or the request is empty.
                    int skip = pullSkip(bufin);

                    if (m_deb != null)
                    {
                        m_deb.Write("SKIP {0}\n", skip);
                        m_deb.Flush();
                    }
                    // A skip of 0 leaves the index untouched. The reply is "Done" with D4OK either
                    // way.
                    if (skip != 0)
                        m_alphaIndex.skip(skip);
                    break;

                case GenapiFunctionCodes.GET_POSITION:	//Get surname index ranking
                    if (m_deb != null)
                    {
                        m_deb.Write("GET_POSITION\n");
                        m_deb.Flush();
                    }
                    xd = new CGxmlDocument();
                    XmlElement positionRoot = xd.writeHeader();
                    XmlElement e = xd.CreateElement("position");
                    double pos;
                    // The position element is built from pos whatever getPosition returns; only
                    // errCode reports failure.
                    errCode = m_alphaIndex.getPosition(out pos);
                    XmlText t = xd.CreateTextNode(pos.ToString());
                    e.AppendChild(t);
                    positionRoot.AppendChild(e);
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.SET_POSITION:	//Set surname index ranking
                    // pos is the variable declared in the GET_POSITION section. Variables declared
                    // in one switch section are in scope for the whole switch block.
                    pos = pullPos(bufin);

                    if (m_deb != null)
                    {
                        m_deb.Write("SET_POSITION {0}\n", pos);
                        m_deb.Flush();
                    }
                    // Moves the alphabetical index to the position that GET_POSITION reported
                    // earlier.
                    errCode = m_alphaIndex.setPosition(pos);

                    break;

                case GenapiFunctionCodes.GET_PEN:	//Get person by name
                    if (m_deb != null)
                    {
                        m_deb.Write("GET_PEN\n");
                        m_deb.Flush();
                    }
                    // The raw request goes to the index, which looks up the name itself and
                    // positions m_cur on the match.
                    errCode = m_alphaIndex.getName(bufin, out m_person);
                    if (errCode == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        map.m_recno = m_alphaIndex.m_cur;
                        errCode = map.getPerson(m_person, out xd);
                        bufout = xd.InnerXml;
                    }
                    break;

                case GenapiFunctionCodes.GET_FO:	//Fact Notes			
                    id = pull(bufin, "id");

                    // The fact id and the relationship id both reach get_fo; the type text is not
                    // used here.
                    factID = pullFactRelID(bufin, out relID, out eventType);

                    if (m_deb != null)
                    {
                        m_deb.Write("GET_FO id = {0}  factID = {1}\n", id, factID);
                        m_deb.Flush();
                    }
                    if (id == 0)
                        errCode = GenapiReturnCode.r4after;
                    // get_fo writes bufout itself. On success it also starts the citation cursor
                    // that GETN_FO advances.
                    errCode = get_fo(id, factID, relID, out bufout);
                    break;

                case GenapiFunctionCodes.GETN_FO:	//Next Fact Notes			
                    if (m_deb != null)
                    {
                        m_deb.Write("GETN_FO\n");
                        m_deb.Flush();
                    }
                    // Continues the citation list that the last GET_FO started.
                    errCode = getn_fo(out bufout);
                    break;

                case GenapiFunctionCodes.BUILD_CIT:		//Build source citation
                case GenapiFunctionCodes.FORMAT_CIT:	//Format source citation

                    id = pull(bufin, "id");

                    // pullCitationID looks only under a root <person> element; a request wrapped
                    // in <persons> yields 0.
                    SourceID citID = pullCitationID(bufin);

                    if (m_deb != null)
                    {
                        m_deb.Write("BUILD_CIT/FORMAT_CIT person id = {0}  cit ID = {1}\n", id, citID);
                        m_deb.Flush();
                    }

                    // A missing person or citation id, or a version at or below FTM2008_SE_P, gets
                    // a zero reply and r4after without reaching the citation helper.
                    if (id == 0 ||
                        citID == 0 ||
                        (m_FTM_ver <= FTM_VER_ENUM.FTM2008_SE_P))
                    {
                        xd = new CGxmlDocument();
                        xd.makeZeroReply();
                        bufout = xd.InnerXml;
                        errCode = GenapiReturnCode.r4after;
                        if (m_deb != null)
                        {
                            m_deb.Write("BUILD_CIT/FORMAT_CIT zero person id or cit ID\n", id, citID);
                            m_deb.Flush();
                        }
                        break;
                    }

                    // The fact and relationship ids are read only after the guard, so rejected
                    // requests skip this parse.
                    factID = pullFactRelID(bufin, out relID, out eventType);

                    errCode = format_cit(id, factID, relID, citID, out bufout);
                    break;

                // Replies with the alphabetical index's current record number inside
                // <currentRecord>. GO_REC reads the same element name back from <persons>.
                case GenapiFunctionCodes.GET_CURR_RECPTR:

                    if (m_deb != null)
                    {
                        m_deb.Write("GET_CURR_RECPTR {0}\n", m_alphaIndex.m_cur);
                        m_deb.Flush();
                    }
                    xd = new CGxmlDocument();
                    XmlElement rootEl = xd.writeHeader();
                    XmlElement elRoot = xd.CreateElement("currentRecord");
                    XmlText txtRoot = xd.CreateTextNode(m_alphaIndex.m_cur.ToString());
                    elRoot.AppendChild(txtRoot);
                    rootEl.AppendChild(elRoot);
                    bufout = xd.InnerXml;
                    break;

                case GenapiFunctionCodes.GO_REC:
                    // pullRecPtr returns 0 when <persons><currentRecord> is absent. setCurRec is
                    // then called with 0.
                    int recno = pullRecPtr(bufin);

                    if (m_deb != null)
                    {
                        m_deb.Write("GO_REC {0}\n", recno);
                        m_deb.Flush();
                    }
                    errCode = m_alphaIndex.setCurRec(recno);

                    break;

                case GenapiFunctionCodes.GETP_PE:	//Get previous person			
                    if (m_deb != null)
                    {
                        m_deb.Write("GETP_PE\n");
                        m_deb.Flush();
                    }
                    // Steps the alphabetical index back one entry. On failure bufout stays "Done"
                    // and the index's code is returned.
                    if ((errCode = m_alphaIndex.getPrevious(out m_person)) == GenapiReturnCode.D4OK)
                    {
                        CGperson map = new CGperson();
                        map.m_recno = m_alphaIndex.m_cur;
                        if (m_deb != null)
                        {
                            m_deb.Write("\tp is [{0}] {1}\n", m_person.ID, m_person.Name);
                            m_deb.Flush();
                        }

                        // The reply is only used when mapping the person succeeds; otherwise
                        // bufout stays "Done".
                        if ((errCode = map.getPerson(m_person, out xd)) == GenapiReturnCode.D4OK)
                            bufout = xd.InnerXml;
                    }
                    break;

                case GenapiFunctionCodes.SET_KEY:	//Set search key
                    // pullKey turns the <persons><key> integer into a GenapiKeyType, or
                    // KEY_UNDEFINED when it is absent.
                    GenapiKeyType keyType = pullKey(bufin);
                    if (m_deb != null)
                    {
                        m_deb.Write("SET_KEY keyType = {0}\n", (int)keyType);
                        m_deb.Flush();
                    }
                    // setCurrKey maps KEY_NAME to ALPHA and every other key to NORMAL.
                    errCode = setCurrKey(keyType);

                    break;

                case GenapiFunctionCodes.CURR_KEY:	//Get current search key
                    if (m_deb != null)
                    {
                        m_deb.Write("CURR_KEY m_fileMode = {0}\n", m_fileMode);
                        m_deb.Flush();
                    }
                    // The reply reports KEY_NAME while in ALPHA mode and KEY_PIN otherwise.
                    errCode = getCurrKey(out bufout);

                    break;

                // These named codes share the default branch. They answer D4OK with bufout "Done",
                // and only the trace records that they were not handled.
                case GenapiFunctionCodes.ALPHA_INDEX_FIRST:	//Set Alpha Insertion Location
                case GenapiFunctionCodes.ALPHA_INDEX_NEXT:	//Set next Alpha Insertion Location
                case GenapiFunctionCodes.GET_EV_USER_COUNT:	//User events count
                case GenapiFunctionCodes.GET_EV_USER_DESC:	//Get user event description
                case GenapiFunctionCodes.GET_EV_MUSER_COUNT:	//Custom events count
                case GenapiFunctionCodes.GET_EV_MUSER_DESC:	//Get event description
                default:
                    msg = string.Format(
                        "GENIMP code {0} not implemented", func);
                    if (m_deb != null)
                    {
                        m_deb.Write(msg);
                        m_deb.Flush();
                    }
                    break;
            }
            return errCode;
        }
        /// <summary>
        /// Opens fileName, or reuses the service when that name is already loaded, then rebuilds
        /// the alphabetical index and resets cached cursors. For example, opening "a" twice skips
        /// GetDataService on the second call but still rebuilds the index and clears the
        /// extractors.
        /// </summary>
        public bool openFile(string fileName, //The file name
        out string bufout)					//Results of opening
        {
            bufout = "";

            // A new service is created only when no file is loaded or a different name is
            // requested.
            if ((m_fileName == null) || (m_fileName != fileName))
            {
                // The previous service is disposed before being replaced, so two services never
                // hold files at once through this instance.
                if (m_dataService != null)
                    m_dataService.Dispose();
                m_dataService = null;
                // Marking closed before the attempt leaves the instance closed if GetDataService
                // throws.
                m_bOpen = false;
                m_fileName = fileName;
                try
                {
                    m_dataService = FTM.Plugins.External.ExternalAccess.GetDataService(m_fileName);
                }
                catch (Exception ee)
                {
                    // Builds text such as: Type System.IO.IOException, "message" (inner
                    // exception). The caller receives it in bufout together with the failure
                    // suffix.
                    bufout = "Type ";
                    bufout += ee.GetType().ToString();
                    bufout += ", \"" + ee.Message + "\"";
                    if (ee.InnerException != null)
                    {
                        bufout += " (" + ee.InnerException.ToString() + ")";
                    }
                    if (m_deb != null)
                    {
                        m_deb.Write("openFile Exception {0}\n", bufout);
                        m_deb.Flush();
                    }
                }
            }
            // A null service after the attempt means no usable file. The failure text is appended
            // to any exception description already in bufout.
            if (m_dataService == null)
            {
                // Clearing the name makes the next open of the same path try again instead of
                // treating it as already loaded.
                m_fileName = null;
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/openFile {0} 'GetDataService' failed\n", fileName);
                    if ((m_dataService != null) && (m_dataService.FileName != null))
                    {
                        m_deb.Write("\t\tm_dataService.FileName = {1}", m_dataService.FileName);
                    }
                    m_deb.Flush();
                }
                bufout += "'GetDataService' failed";
                return false;
            }

            // -1 marks the home person as not chosen. defaultIndiv fills it in on first use.
            m_HomePerson = (PersonID)(-1);

            // The count is cached at open time.
            m_totPersons = m_dataService.People.Count;
            m_bOpen = true;
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/openFile Setting m_fileMode to ALPHA\n");
                m_deb.Flush();
            }

            // Each open starts in NORMAL mode whatever mode the previous file ended in.
            m_fileMode = GenapiFileMode.NORMAL;


            // A new index over every person in the service, carrying the trace writer, replaces
            // any index from a previous file.
            m_alphaIndex = new CGalphaIndex();
            m_alphaIndex.m_deb = m_deb;
            m_alphaIndex.createIndex(m_dataService);

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/openFile completed OK\n");
                m_deb.Flush();
            }
            //Clear any cached data extracted from person xml
            m_extract_ev.m_id = m_extract_par.m_id = m_extract_chi.m_id = 0;
            // Forgetting the last person stops get_fo from reusing a person object from the
            // previous file.
            m_person = null;

            bufout = "OK";
            return true;
        }

        /// <summary>
        /// Default overload that requests every section of the person XML.
        /// </summary>
        public GenapiReturnCode get_pep(PersonID id, out CGxmlDocument personXMLdoc)
        {
            return get_pep(id, out personXMLdoc, getPersonType.ALL);
        }

        /// <summary>
        /// Fetches one person into m_person and maps it to XML. The type argument selects which
        /// parts getPerson writes.
        /// </summary>
        public GenapiReturnCode get_pep(PersonID id, out CGxmlDocument personXMLdoc, getPersonType type)
        {
            CGperson map = new CGperson();
            map.m_deb = this.m_deb;

            personXMLdoc = null;

            // For id 0, personXMLdoc stays null, unlike the not-found case below, which returns a
            // zero reply. Callers that read InnerXml must allow for this.
            if (id == 0)
                return GenapiReturnCode.r4after;

            // m_person is overwritten before the null check, so a failed lookup also clears the
            // remembered person.
            m_person = m_dataService.People.Get(id);
            if (m_person == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("get_pep id={0}, m_person == null\n", id);
                    m_deb.Flush();
                }
                personXMLdoc = new CGxmlDocument();
                personXMLdoc.makeZeroReply();

                return GenapiReturnCode.r4after;
            }

            if (m_deb != null)
            {
                m_deb.Write("\tget_pep id={0}, type = {2}, name = {1}\n", id, m_person.Name, type);
                m_deb.Flush();
            }
            return map.getPerson(m_person, out personXMLdoc, type);
        }

        /// <summary>
        /// Starts the event walk for a person and returns the first event. When id differs from
        /// m_extract_ev.m_id, it fetches the full person XML and excerpts it; otherwise it rewinds
        /// the event and relationship cursors without refetching. For example, GET_EV 5, GETN_EV,
        /// then GET_EV 5 again restarts from person 5's first event using the cached excerpt.
        /// </summary>
        public GenapiReturnCode get_ev(PersonID id, out CGxmlDocument evXMLdoc)
        {
            if (id != m_extract_ev.m_id)
            {
                //We need to extract events for a new person from FTM
                get_pep(id, out evXMLdoc, getPersonType.ALL);
                // The document get_pep produced is used only as excerpt input. evXMLdoc is
                // reassigned by getn_ev below.
                m_extract_ev.excerpt(evXMLdoc);
            }
            else
            {
                //Continuing extraction of events for an existing person
                m_extract_ev.initEv();
                // Rewinds both lists because the event walk covers the person's events and their
                // relationship events.
                m_extract_ev.initRel();
            }
            return getn_ev(id, out evXMLdoc);
        }
        /// <summary>
        /// The id argument does not select the event; the next item comes from m_extract_ev's
        /// current cursor. The trace writer is refreshed on each call.
        /// </summary>
        public GenapiReturnCode getn_ev(PersonID id, out CGxmlDocument evXMLdoc)
        {
            m_extract_ev.m_deb = m_deb;
            return m_extract_ev.nextEvent(out evXMLdoc);
        }
        /// <summary>
        /// Same caching scheme as get_ev, keyed on m_extract_par.m_id and rewound with initPar.
        /// </summary>
        public GenapiReturnCode get_parents(PersonID id, out CGxmlDocument evXMLdoc)
        {
            if (id != m_extract_par.m_id)
            {
                //We need to extract events for a new person from FTM
                get_pep(id, out evXMLdoc);
                m_extract_par.excerpt(evXMLdoc);
            }
            else
            {
                //Continuing extraction of events for an existing person
                m_extract_par.initPar();
            }
            return getn_parents(id, out evXMLdoc);
        }
        /// <summary>
        /// Turns the next parent element of the cached excerpt into that parent's full person XML.
        /// </summary>
        public GenapiReturnCode getn_parents(PersonID id, out CGxmlDocument parXMLdoc)
        {
            XmlElement parentEl = m_extract_par.nextParent();
            // pid is null only when nextParent returns no element, which marks the end of the
            // parent list.
            string pid = (parentEl == null) ? null : parentEl.GetAttribute("id");

            if (pid == null)
            {
                parXMLdoc = new CGxmlDocument();
                parXMLdoc.makeZeroReply();
                return GenapiReturnCode.r4after;
            }
            // The parent's id attribute is parsed as a decimal integer.
            PersonID pp = (PersonID)Convert.ToInt32(pid);
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/getn_parents Setting m_fileMode to NORMAL\n");
                m_deb.Flush();
            }
            // Returning a parent leaves NORMAL mode set, so a following GETN_PE walks the child
            // cursor.
            m_fileMode = GenapiFileMode.NORMAL;
            return get_pep(pp, out parXMLdoc);
        }


        /// <summary>
        /// Delegates to get_pef, so both names share the child cursor.
        /// </summary>
        public GenapiReturnCode get_pem(PersonID id, out CGxmlDocument childXMLdoc)
        {
            return get_pef(id, out childXMLdoc);
        }

        /// <summary>
        /// Loads a person's children into m_extract_chi, refetching only when id differs from the
        /// cached m_id and otherwise rewinding with initCh, then returns the first child's person
        /// XML.
        /// </summary>
        public GenapiReturnCode get_pef(PersonID id, out CGxmlDocument childXMLdoc)
        {
            if (id != m_extract_chi.m_id)
            {
                //We need to extract children for a new person from FTM
                get_pep(id, out childXMLdoc);
                m_extract_chi.excerpt(childXMLdoc);

            }
            else //Continuing extraction of children for an existing person
                m_extract_chi.initCh();

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/get_pef id = {0} Setting m_fileMode to CHILD\n", id);
                m_deb.Flush();
            }
            // CHILD and NORMAL share the value 0, so this assignment is the CHILD mode that the
            // trace names.
            m_fileMode = GenapiFileMode.NORMAL;
            return getn_pe(out childXMLdoc);
        }
        /// <summary>
        /// The result depends on m_fileMode. NORMAL returns the next child id from m_extract_chi as
        /// full person XML, and ALPHA advances the alphabetical index and returns the person there.
        /// </summary>
        public GenapiReturnCode getn_pe(out CGxmlDocument peXMLdoc)
        {
            if (m_fileMode == GenapiFileMode.NORMAL)
            {
                PersonID pid;

                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/getn_pe CHILD\n");
                    m_deb.Flush();
                }
                // nextChild returns 0 once the children are exhausted. That produces the zero
                // reply and r4after below.
                pid = (PersonID)m_extract_chi.nextChild();

                if (pid == 0)
                {
                    peXMLdoc = new CGxmlDocument();
                    peXMLdoc.makeZeroReply();

                    return GenapiReturnCode.r4after;
                }
                return get_pep(pid, out peXMLdoc);
            }
            else if (m_fileMode == GenapiFileMode.ALPHA)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/getn_pe ALPHA\n");
                    m_deb.Flush();
                }
                // getNext moves m_cur forward and fills m_person. A non-D4OK code ends the walk.
                GenapiReturnCode err = m_alphaIndex.getNext(out m_person);
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/getn_pe/m_alphaIndex.getNext returns {0}\n", err);
                    m_deb.Flush();
                }
                if (err == GenapiReturnCode.D4OK)
                {
                    CGperson map = new CGperson();
                    // The reply carries the index position reached, as GETC_PE does.
                    map.m_recno = m_alphaIndex.m_cur;
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/getn_pe/p is [{0}] {1}\n", m_person.ID, m_person.Name);
                        m_deb.Flush();
                    }


                    return map.getPerson(m_person, out peXMLdoc);

                }
                peXMLdoc = new CGxmlDocument();
                // The index's own code is returned with an empty reply, so the caller can tell
                // end-of-index from other failures.
                peXMLdoc.makeZeroReply();
                return err;
            }

            //invariant Error: file mode not properly initialised
            if (m_deb != null)
            {
                m_deb.Write("\tgetn_pe UNKNOWN\n");
                m_deb.Flush();
            }
            // Only an m_fileMode holding a value outside the enum's members reaches this point.
            peXMLdoc = null;
            return GenapiReturnCode.r4after;
        }
        /// <summary>
        /// Reads one integer attribute of the request's person element. It accepts
        /// &lt;persons&gt;&lt;person .../&gt;&lt;/persons&gt; or a root &lt;person .../&gt;. For
        /// example, &lt;?xml version="1.0"?&gt;&lt;persons&gt;&lt;person
        /// id="42"/&gt;&lt;/persons&gt; with attrib "id" gives 42. An empty request, a missing
        /// element or a missing attribute gives 0.
        /// </summary>
        public PersonID pull(string bufin, //XML supplied by C#
            string attrib)     //Specific attribute to find
        {
            XmlDocument xd = new XmlDocument();
            XmlElement personEl = null;
            // Empty input returns 0 before LoadXml, which would throw on an empty string.
            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            // Skips a leading XML declaration so that XmlFile is the root element. Without a
            // declaration the first child is used as it is.
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            // The string indexer returns the first child element with that name, or null.
            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                personEl = personsEl["person"];
            else
                personEl = XmlFile["person"];

            if (personEl == null)
                return 0;
            else
            {
                string s = personEl.GetAttribute(attrib);
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so the
                // length test maps that case to 0.
                if (s != null && s.Length > 0)
                    return (PersonID)Convert.ToInt32(s);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns the id of the first &lt;parent&gt; whose &lt;gender&gt; text equals gender
        /// exactly. For example, with parents &lt;parent
        /// id="7"&gt;&lt;gender&gt;male&lt;/gender&gt;&lt;/parent&gt; and &lt;parent
        /// id="9"&gt;&lt;gender&gt;female&lt;/gender&gt;&lt;/parent&gt;, gender "female" gives 9. A
        /// matching parent without an id gives 0 at once, without checking later parents.
        /// </summary>
        public PersonID pullParentID(string bufin,
            string gender)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement personEl = null;
            XmlElement parEl = null;
            XmlElement genEl = null;
            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                personEl = personsEl["person"];
            else
                personEl = XmlFile["person"];

            if (personEl == null)
                return 0;

            parEl = personEl["parent"];
            if ((parEl == null) && (m_deb != null))
            {
                m_deb.Write("pullParentID: node parent not found\n");
                m_deb.Flush();
            }
            // Walks the sibling chain that starts at the first <parent> child of the person.
            while (parEl != null)
            {
                genEl = parEl["gender"];
                if (genEl != null)
                {
                    // The gender element's first child is taken as its text node. An empty
                    // <gender/> has no child, which leads to the "genderText not found" trace.
                    XmlText valueText = (XmlText)genEl.FirstChild;
                    if (valueText != null)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("pullParentID: comparing {0} to {1}\n", valueText.Value, gender);
                            m_deb.Flush();
                        }
                        // The comparison is ordinal and case-sensitive, so "Female" would not
                        // match "female".
                        if (valueText.Value == gender)
                        {
                            string s = parEl.GetAttribute("id");
                            if (s != null && s.Length > 0)
                            {
                                if (m_deb != null)
                                {
                                    m_deb.Write("pullParentID: parent ID = {0}\n", s);
                                    m_deb.Flush();
                                }
                                return (PersonID)Convert.ToInt32(s);
                            }
                            else
                                return 0;
                        }
                    }
                    else if (m_deb != null)
                    {
                        m_deb.Write("pullParentID: node genderText not found\n");
                        m_deb.Flush();
                    }
                }
                else if (m_deb != null)
                {
                    m_deb.Write("pullParentID: node gender not found\n");
                    m_deb.Flush();
                }
                // Moves on to the next sibling node whatever its name. Siblings are cast to
                // XmlElement.
                parEl = (XmlElement)parEl.NextSibling;
            }
            return 0;
        }
        /// <summary>
        /// Reads the double in &lt;persons&gt;&lt;position&gt;. A root &lt;person&gt; wrapper is
        /// not searched, and a missing element gives 0.
        /// </summary>
        public double pullPos(string bufin)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement positionEl = null;

            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                positionEl = personsEl["position"];

            if (positionEl == null)
                return 0;
            else
            {
                return Convert.ToDouble(positionEl.FirstChild.Value);
            }
        }
        /// <summary>
        /// Returns the home person. Since openFile sets m_HomePerson to -1, the first call takes
        /// the first person the service enumerates and stores that id, so later calls return the
        /// same person until the next open.
        /// </summary>
        public GenapiReturnCode defaultIndiv(out CGxmlDocument peXMLdoc)
        {
            if (m_HomePerson >= 0)
            {
                return get_pep(m_HomePerson, out peXMLdoc);
            }

            // Home person not find: Get the first person in database
            foreach (IPerson p in m_dataService.People.GetAll())
            {
                m_HomePerson = p.ID;
                if (m_deb != null)
                {
                    m_deb.Write("CFTMfile/defaultIndiv: p.ID = {0}\n", p.ID);
                    m_deb.Flush();
                }
                break;
            }
            if (m_HomePerson >= 0)
            {
                return get_pep(m_HomePerson, out peXMLdoc);
            }
            // With no people at all, an empty document without a zero reply is returned alongside
            // r4after.
            peXMLdoc = new CGxmlDocument();
            return GenapiReturnCode.r4after;
        }
        /// <summary>
        /// Looks up the person, uses the Photo property or else the first item in the person's
        /// media container, and replies &lt;person
        /// id&gt;&lt;photo&gt;filename&lt;/photo&gt;&lt;/person&gt;.
        /// </summary>
        public GenapiReturnCode get_photo(PersonID id, out CGxmlDocument xd)
        {
            xd = new CGxmlDocument();

            // m_person is replaced by this lookup, even when the lookup fails.
            m_person = m_dataService.People.Get(id);
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/get_photo id = {0}", id);
                m_deb.Flush();
                if (m_person != null)
                {
                    m_deb.Write("  CFTMfile/get_photo m_person = {0}", m_person.ToString());
                    m_deb.Flush();
                    if (m_person.Photo != null)
                    {
                        m_deb.Write("  CFTMfile/get_photo m_person.Photo = {0}", m_person.Photo.ToString());
                        m_deb.Flush();
                        if (m_person.Photo.Filename != null)
                        {
                            m_deb.Write("  CFTMfile/get_photo photo.Filename = {0}", m_person.Photo.Filename);
                            m_deb.Flush();
                        }
                    }
                }
                m_deb.Write("\n");
                m_deb.Flush();
            }
            // An unknown id gives a zero reply and r4after.
            if (m_person == null)
            {
                xd.makeZeroReply();
                return GenapiReturnCode.r4after;
            }

            IMedia photo = m_person.Photo;
            if (photo == null)
            {
                // Used only when no Photo is set. The person is treated as a media container and
                // its first item is taken.
                IMediaContainer mediaContainer = m_person as IMediaContainer;

                foreach (IMedia m in mediaContainer.Media.GetAll())
                {
                    photo = m;
                    break;
                }
            }
            // A media item without a file name counts as no photo.
            if (photo == null || photo.Filename == null)
            {
                xd.makeZeroReply();
                return GenapiReturnCode.r4after;
            }

            XmlElement el;
            XmlElement root = xd.writeHeader();
            XmlElement per = xd.CreateElement("person");
            root.AppendChild(per);
            per.SetAttribute("id", id.ToString());
            el = xd.CreateElement("photo");
            XmlText txt = xd.CreateTextNode(photo.Filename);
            el.AppendChild(txt);
            per.AppendChild(el);
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/get_photo Got photo OK");
                m_deb.Flush();
            }

            return GenapiReturnCode.D4OK;
        }

        /// <summary>
        /// Fetches the citations of one fact or relationship of a person into m_cita and writes the
        /// first reply into bufout. Versions at or below FTM2008_SE_P get a zero reply straight
        /// away.
        /// </summary>
        public GenapiReturnCode get_fo(PersonID id, FactID factID, RelationshipID relID, out string bufout)
        {
            CGxmlDocument xd = new CGxmlDocument();

            // Avoid debug error message if graphic GUI accidentially calls get_fo when this is not supported
            if (m_FTM_ver <= FTM_VER_ENUM.FTM2008_SE_P)
            {
                xd.makeZeroReply();
                bufout = xd.InnerXml;
                return GenapiReturnCode.r4after;
            }

            //Optimisation, return notes for the most recent person if the request continues to relate to that person
            if (m_person == null || m_person.ID != id)
            {
                m_person = m_dataService.People.Get(id);
            }

            // getCitations also primes m_cita's cursor, which later getn_fo calls advance.
            GenapiReturnCode returnCode = m_cita.getCitations(m_person, factID, relID, out xd);
            // A null document from getCitations becomes an empty reply string rather than an
            // exception.
            if (xd != null)
                bufout = xd.InnerXml;
            else
                bufout = "";

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/get_fo\n");
                m_deb.Flush();
            }
            return returnCode;
        }
        /// <summary>
        /// Writes the next citation from m_cita's cursor into bufout, using the document
        /// getNextCitation returns.
        /// </summary>
        public GenapiReturnCode getn_fo(out string bufout)
        {
            CGxmlDocument xd = new CGxmlDocument();
            GenapiReturnCode err = m_cita.getNextCitation(out xd);
            bufout = xd.InnerXml;

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/getn_fo {0}\n", bufout);
                m_deb.Flush();
            }

            return err;
        }

        /// <summary>
        /// Always refetches the person, unlike get_fo. It then asks m_cita to format one citation
        /// of the given fact or relationship. Any failure yields an empty bufout with the failing
        /// code.
        /// </summary>
        public GenapiReturnCode format_cit(PersonID id, FactID factID, RelationshipID relID, SourceID citID, out string bufout)
        {
            CGxmlDocument xd = new CGxmlDocument();

            m_person = m_dataService.People.Get(id);
            if (m_person == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/format_cit People.Get({0}) failed\n", id);
                    m_deb.Flush();
                }
                bufout = "";
                return GenapiReturnCode.r4after;
            }
            if (m_cita == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/format_cit m_cita is null\n");
                    m_deb.Flush();
                }
                bufout = "";
                return GenapiReturnCode.r4after;
            }
            GenapiReturnCode returnCode = m_cita.formatCitation(m_person, factID, relID, citID, out xd);
            // A reply is only passed on when formatting succeeded; otherwise bufout is empty.
            if (returnCode == GenapiReturnCode.D4OK)
                bufout = xd.InnerXml;
            else
                bufout = "";

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/format_cit {0}\n", bufout);
                m_deb.Flush();
            }

            return returnCode;
        }

        /// <summary>
        /// Reads the event element of the request's person. It returns the event id attribute as a
        /// FactID, the nested &lt;relationship&gt; id through relID, and the &lt;type&gt; text
        /// through type. For example, &lt;person id="5"&gt;&lt;event id="12"&gt;&lt;relationship
        /// id="3"/&gt;&lt;type&gt;relationship&lt;/type&gt;&lt;/event&gt;&lt;/person&gt; gives 12,
        /// relID 3 and type "relationship". Missing parts give 0 or "".
        /// </summary>
        public FactID pullFactRelID(string bufin, out RelationshipID relID, out string type)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement personEl = null;
            type = "";

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID We're in!\n");
                m_deb.Flush();
            }
            // relID and type are set before any early return, so the out parameters have defined
            // values on every path.
            relID = 0;
            if (bufin.Length == 0)
                return 0;

            xd.LoadXml(bufin);

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID after 'xd.LoadXml(bufin)'\n");
                m_deb.Flush();
            }

            string s = null;
            int f;

            //Find the person element	
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                personEl = personsEl["person"];
            else
                personEl = XmlFile["person"];

            if (personEl == null)
                return 0;

            // The first <event> child is the only one read.
            XmlElement eventEl = personEl["event"];
            if (eventEl == null)
                return 0;

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID before 'eventEl.GetAttribute(\"id\")'\n");
                m_deb.Flush();
            }
            s = eventEl.GetAttribute("id");
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID after 'eventEl.GetAttribute(\"id\")' attr = {0}\n", s);
                m_deb.Flush();
            }

            //Find the event identifier
            if (s != null && s.Length > 0)
                f = Convert.ToInt32(s);
            else
                f = 0;

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID before 'eventEl[\"relationship\"]'\n");
                m_deb.Flush();
            }
            // The relationship element is optional. Without it relID stays 0.
            XmlElement relatEl = eventEl["relationship"];
            if (relatEl != null)
            {
                s = relatEl.GetAttribute("id");
                if (s != null && s.Length > 0)
                    relID = (RelationshipID)Convert.ToInt32(s);
            }
            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID after 'relatEl.GetAttribute(\"id\")' relID = {0}\n", relID);
                m_deb.Flush();
            }

            // type stays "" unless <type> has a first child with a value.
            XmlElement typeEl = eventEl["type"];
            if (typeEl != null)
            {
                if (typeEl.FirstChild != null)
                {
                    if (typeEl.FirstChild.Value != null)
                    {
                        type = typeEl.FirstChild.Value;
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCFTMfile/pullFactRelID/typeEl type = {0}\n", type);
                            m_deb.Flush();
                        }
                    }
                }
            }
            else if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/pullFactRelID/typeEl null \n");
                m_deb.Flush();
            }
            return (FactID)f;
        }

        /// <summary>
        /// Reads the signed step count in &lt;persons&gt;&lt;skip&gt;. A missing element or an
        /// empty request gives 0, which SKIP treats as no movement.
        /// </summary>
        public int pullSkip(string bufin)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement skipEl = null;

            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                skipEl = personsEl["skip"];

            if (skipEl == null)
                return 0;
            else
            {
                // The text is parsed by Convert.ToInt32, so a value such as "-3" comes back as a
                // negative step.
                return Convert.ToInt32(skipEl.FirstChild.Value);
            }
        }

        /// <summary>
        /// Reads &lt;persons&gt;&lt;currentRecord&gt;, the element that GET_CURR_RECPTR writes, so
        /// a saved position can be restored with GO_REC.
        /// </summary>
        public int pullRecPtr(string bufin)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement recordEl = null;

            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                recordEl = personsEl["currentRecord"];

            if (recordEl == null)
                return 0;
            else
            {
                return Convert.ToInt32(recordEl.FirstChild.Value);
            }
        }

        /// <summary>
        /// Reads the integer in &lt;persons&gt;&lt;key&gt; and casts it to GenapiKeyType. Values
        /// outside the named members are still cast, and setCurrKey's default branch turns them
        /// into NORMAL mode.
        /// </summary>
        public GenapiKeyType pullKey(string bufin)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement keyEl = null;

            if (bufin.Length == 0)
                return GenapiKeyType.KEY_UNDEFINED;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personsEl = XmlFile["persons"];
            if (personsEl != null)
                keyEl = personsEl["key"];

            if (keyEl == null)
                return GenapiKeyType.KEY_UNDEFINED;
            else
            {
                string p = keyEl.FirstChild.Value;
                if (m_deb != null)
                {
                    m_deb.Write("pullKey = {0}\n", p);
                    m_deb.Flush();
                }
                return (GenapiKeyType)Convert.ToInt32(p);
            }
        }


        /// <summary>
        /// Reads &lt;person&gt;&lt;event&gt;&lt;citation id=...&gt; from a root &lt;person&gt;
        /// element only. Any missing level gives 0, which BUILD_CIT and FORMAT_CIT reject.
        /// </summary>
        public SourceID pullCitationID(string bufin)
        {
            XmlDocument xd = new XmlDocument();

            if (bufin.Length == 0)
                return 0;
            xd.LoadXml(bufin);

            // find the Genapi input xml message
            XmlNode XmlFile = xd.FirstChild;
            if (XmlFile.NodeType == XmlNodeType.XmlDeclaration)
                if (XmlFile.NextSibling != null)
                    XmlFile = XmlFile.NextSibling;

            XmlElement personEl = XmlFile["person"];
            if (personEl == null)
                return 0;

            XmlElement eventEl = personEl["event"];
            if (eventEl == null)
                return 0;

            XmlElement citationEl = eventEl["citation"];
            if (citationEl == null)
                return 0;

            string s = citationEl.GetAttribute("id");
            if (s != null && s.Length > 0)
                return (SourceID)Convert.ToInt32(s);
            else
                return 0;
        }

        /// <summary>
        /// Reports the current key as KEY_NAME in ALPHA mode and KEY_PIN otherwise. The key is
        /// written as its integer value inside &lt;key&gt;.
        /// </summary>
        private GenapiReturnCode getCurrKey(out string bufout)
        {
            GenapiKeyType keyVal;
            XmlElement rootEl;
            XmlElement elRoot;
            XmlText txtRoot;

            switch (m_fileMode)
            {
                case GenapiFileMode.ALPHA:
                    keyVal = GenapiKeyType.KEY_NAME;
                    break;
                case GenapiFileMode.NORMAL:
                    keyVal = GenapiKeyType.KEY_PIN;
                    break;
                default:
                    keyVal = GenapiKeyType.KEY_PIN;
                    break;

            }
            CGxmlDocument xd = new CGxmlDocument();
            rootEl = xd.writeHeader();
            elRoot = xd.CreateElement("key");
            txtRoot = xd.CreateTextNode((Convert.ToInt32(keyVal)).ToString());
            elRoot.AppendChild(txtRoot);
            rootEl.AppendChild(elRoot);
            bufout = xd.InnerXml;
            return GenapiReturnCode.D4OK;
        }
        /// <summary>
        /// Maps a key to a file mode: KEY_NAME selects ALPHA, and KEY_PIN or any other value
        /// selects NORMAL. The alphabetical index position is not changed, and the result is D4OK
        /// in every case.
        /// </summary>
        private GenapiReturnCode setCurrKey(GenapiKeyType keyType)
        {
            switch (keyType)
            {
                case GenapiKeyType.KEY_PIN:
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to NORMAL\n");
                        m_deb.Flush();
                    }
                    m_fileMode = GenapiFileMode.NORMAL;
                    break;
                case GenapiKeyType.KEY_NAME:
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to ALPHA\n");
                        m_deb.Flush();
                    }
                    m_fileMode = GenapiFileMode.ALPHA;
                    break;
                default:
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to NORMAL\n");
                        m_deb.Flush();
                    }
                    m_fileMode = GenapiFileMode.NORMAL;
                    break;
            }
            return GenapiReturnCode.D4OK;
        }

        /// <summary>
        /// Fetches the person into m_person and reads its notes through CNotes. The result is D4OK
        /// only when getNotes reports that notes were found.
        /// </summary>
        public GenapiReturnCode get_memo_text(PersonID id, out string memoText)
        {
            memoText = "";
            GenapiReturnCode err;

            m_person = m_dataService.People.Get(id);
            if (m_person == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_text p == null\n");
                    m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
            }
            // The person object is cast directly to INoteContainer.
            INoteContainer notes = (INoteContainer)m_person;
            CNotes map = new CNotes();
            if (map.getNotes(ref notes, out memoText))
            {

                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_text found notes {0}\n", notes.ToString());
                    m_deb.Flush();
                }
                err = GenapiReturnCode.D4OK;
            }
            else
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_text did not find notes\n");
                    m_deb.Flush();
                }
                err = GenapiReturnCode.r4after;
            }

            return err;
        }
        /// <summary>
        /// Wraps get_memo_text in a reply such as &lt;person id="5"&gt;&lt;notes
        /// length="11"&gt;Born abroad&lt;/notes&gt;&lt;/person&gt;. Any failure gives a zero reply
        /// with the failing code.
        /// </summary>
        public GenapiReturnCode get_memo(PersonID id, out CGxmlDocument xd)
        {
            GenapiReturnCode err;
            string itemText = "";

            xd = new CGxmlDocument();
            if ((err = get_memo_text(id, out itemText)) != GenapiReturnCode.D4OK)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tget_memo_text failed\n");
                    m_deb.Flush();
                }
                xd.makeZeroReply();
                return err;
            }
            XmlElement root = xd.writeHeader();
            XmlElement persEl = xd.CreateElement("person");
            root.AppendChild(persEl);
            persEl.SetAttribute("id", id.ToString());
            XmlElement textEl = xd.CreateElement("notes");
            // The length is the character count of the note text, which is what MEMO_LEN callers
            // read.
            textEl.SetAttribute("length", itemText.Length.ToString());
            XmlText txt = xd.CreateTextNode(itemText);
            textEl.AppendChild(txt);
            persEl.AppendChild(textEl);

            return GenapiReturnCode.D4OK;
        }

        /// <summary>
        /// Finds the notes of one fact or relationship of a person. Unless factRel is RELATIONSHIP,
        /// the person's own facts are searched first. Relationships and their facts are searched
        /// next. The first fact with a matching id settles the result: D4OK when it has notes,
        /// r4after when it does not. Nothing matching gives r4after.
        /// </summary>
        public GenapiReturnCode get_memo_ev_text(PersonID id, FactID factID, out string memoText, FACT_REL_ENUM factRel)
        {
            memoText = "";

            if (m_deb != null)
            {
                m_deb.Write("\tCFTMfile/get_memo_ev_text id = {0}  factID = {1}  factRel = {2}\n", id, factID, factRel.ToString());
                m_deb.Flush();
            }

            m_person = m_dataService.People.Get(id);
            if (m_person == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_ev_text p == null\n");
                    m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
            }

            // Person facts are skipped for relationship requests, because those ids are compared
            // with relationship ids below.
            if (factRel != FACT_REL_ENUM.RELATIONSHIP)
            {
                foreach (IFact fact in m_person.Facts.GetAll())
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/get_memo_ev_text/fact comparing fact.ID {0} to factID {1}\n", fact.ID, factID);
                        m_deb.Flush();
                    }
                    if (fact.ID == factID)
                    {
                        INoteContainer itemNote = null;
                        CNotes noteMap = null;

                        itemNote = (INoteContainer)fact;
                        noteMap = new CNotes();
                        // A matching fact with no notes stops the search here, even though a
                        // relationship fact with the same id could follow.
                        if (noteMap.getNotes(ref itemNote, out memoText))
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\tCFTMfile/get_memo_ev_text/fact {0}\n", memoText);
                                m_deb.Flush();
                            }
                            return GenapiReturnCode.D4OK;
                        }
                        return GenapiReturnCode.r4after;
                    }
                }
            }
            // The false argument is passed through to GetRelationships as it is. Each relationship
            // is then checked as a possible target and as a holder of facts.
            foreach (IRelationship relationship in m_person.GetRelationships(false))
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship looking at relationship.ID {0}\n", relationship.ID);
                    m_deb.Flush();
                }
                INoteContainer itemNote2 = null;
                CNotes noteMap2 = null;

                itemNote2 = (INoteContainer)relationship;

                noteMap2 = new CNotes();
                // memoText is refilled with each relationship's notes before its id is compared.
                // When the matching relationship is reached, memoText holds that relationship's
                // notes.
                if (noteMap2.getNotes(ref itemNote2, out memoText))
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/notes {0}\n", memoText);
                        m_deb.Flush();
                    }
                }
                // A relationship matches only for relationship requests, by comparing its numeric
                // id with factID. For example, relationship id 3 matches a request whose event id
                // is 3.
                if (factRel == FACT_REL_ENUM.RELATIONSHIP && (int)relationship.ID == (int)factID)
                {
                    return GenapiReturnCode.D4OK;
                }
                // Facts attached to a relationship are searched for both kinds of request, and the
                // first match decides as above.
                if (relationship.Facts != null)
                {
                    IList<IFact> facts = relationship.Facts.GetAll();
                    foreach (IFact fact in facts)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/fact comparing at relationship.Fact.ID {0} to factID {1}\n", fact.ID, factID);
                            m_deb.Flush();
                        }
                        if (fact.ID == factID)
                        {
                            INoteContainer itemNote3 = null;
                            CNotes noteMap3 = null;

                            itemNote3 = (INoteContainer)fact;

                            noteMap3 = new CNotes();
                            if (noteMap3.getNotes(ref itemNote3, out memoText))
                            {
                                if (m_deb != null)
                                {
                                    m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/fact {0}\n", memoText);
                                    m_deb.Flush();
                                }
                                return GenapiReturnCode.D4OK;
                            }
                            return GenapiReturnCode.r4after;
                        }
                    }
                }
            }
            return GenapiReturnCode.r4after;
        }
        /// <summary>
        /// Wraps get_memo_ev_text in a reply that nests the notes under the event: &lt;person
        /// id&gt;&lt;event id&gt;&lt;notes
        /// length="n"&gt;text&lt;/notes&gt;&lt;/event&gt;&lt;/person&gt;. Any failure gives a zero
        /// reply with the failing code.
        /// </summary>
        public GenapiReturnCode get_memo_ev(PersonID id, FactID factID, out CGxmlDocument xd, FACT_REL_ENUM factRel)
        {
            GenapiReturnCode err;
            string itemText = "";

            xd = new CGxmlDocument();
            if ((err = get_memo_ev_text(id, factID, out itemText, factRel)) != GenapiReturnCode.D4OK)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCFTMfile/get_memo_ev failed\n");
                    m_deb.Flush();
                }
                xd.makeZeroReply();
                return err;
            }
            XmlElement root = xd.writeHeader();
            XmlElement persEl = xd.CreateElement("person");
            root.AppendChild(persEl);
            persEl.SetAttribute("id", id.ToString());
            XmlElement eventEl = xd.CreateElement("event");
            persEl.AppendChild(eventEl);
            // The event id echoes the factID that was asked for, which for relationship requests
            // is the relationship's id.
            eventEl.SetAttribute("id", factID.ToString());
            XmlElement textEl = xd.CreateElement("notes");
            textEl.SetAttribute("length", itemText.Length.ToString());

            XmlText txt = xd.CreateTextNode(itemText);
            textEl.AppendChild(txt);

            eventEl.AppendChild(textEl);

            return GenapiReturnCode.D4OK;
        }
    }
}
