using System;
using System.Xml;

namespace NFTMfile
{
    /// <summary>
    /// Builds the XML replies: a ProgenyGenapix root (ver="1.0", type="person") holding one persons
    /// element.
    /// </summary>
    public class CGxmlDocument : XmlDocument
    {
        /// <summary>
        /// The root is appended to this document, and XmlDocument allows only one document element.
        /// A second call on the same instance throws InvalidOperationException. Returns persons so
        /// callers can append person entries.
        /// </summary>
        public XmlElement writeHeader()
        {
            XmlElement root = this.CreateElement("ProgenyGenapix");
            root.SetAttribute("ver", "1.0");
            root.SetAttribute("type", "person");
            this.AppendChild(root);

            XmlElement persons = this.CreateElement("persons");
            root.AppendChild(persons);
            return persons;
        }
        /// <summary>
        /// Calls writeHeader, so use it only on a fresh document and never after writeHeader or
        /// another reply. Example: id 42 gives &lt;ProgenyGenapix ver="1.0"
        /// type="person"&gt;&lt;persons&gt;&lt;person
        /// id="42"/&gt;&lt;/persons&gt;&lt;/ProgenyGenapix&gt;.
        /// </summary>
        public XmlElement makeIDreply(int id)
        {
            XmlElement persons = writeHeader();
            XmlElement id_output = this.CreateElement("person");
            persons.AppendChild(id_output);
            id_output.SetAttribute("id", id.ToString());
            return id_output;
        }
        /// <summary>
        /// Same shape with person id="0". The returned element is discarded, and the
        /// one-header-per-document rule still applies.
        /// </summary>
        public void makeZeroReply()
        {
            makeIDreply(0);
        }
        public CGxmlDocument() : base() { }
    } // CGxmlDocument class

    /// <summary>
    /// Values are set explicitly and are not in declaration order. DEFAULT_INDIV (66) and GET_DESC
    /// (67) sit among lower codes. Every value from 1 to 67 is used once, so a new code needs 68 or
    /// higher.
    /// </summary>
    public enum GenapiFunctionCodes
    {
        GENIMP_OPEN = 1,			/* gi_open(path, pin_start, n_start, set_type) */
        GENIMP_CLOSE = 2,			/* gi_close() */
        GET_FIRST_SURNAME = 3,		/* gi_get_first_surname( obj_buf, buflen ); */

        TEST_IMPORT_DLL = 4,

        GET_DB_DATE = 5,

        TOT_INDIV = 6,

        DEFAULT_INDIV = 66,

        DEFINE_CALLBACKS = 7,

        AUTHOR = 8,		/* Get name and version of export DLL*/

        GET_EVD = 9,		/* gi_get_ev_dates (int ev_pin, char * dates, int buflen ); */
        GETP_PE = 10,		/* gi_get_pe_by_pin(const int pe_pin); */
        GET_PEN = 11,		/* gi_get_pen_n(const int n); */
        GET_PEM = 12,		/* gi_get_pem_n(const int n); */
        GET_PEF = 13,		/* gi_get_pef_n(const int n); */
        GETF_PEP = 14,		/* gi_get_f_pe_by_pin (const int parent_pin); */
        GETF_PEN = 15,		/* gi_get_f_pen_n(const int n); */
        GETP_PEN = 16,		/* gi_get_p_pen_n(const int n); */
        GETN_PE = 17,		/* gi_get_pe_n( int n ); */
        GET_FO = 18,		/* gi_get_fo(obj_buf, buflen); */
        GETN_FO = 19,		/* gi_get_fo_n(int n); */
        GET_PEP = 20,		/* gi_get_pep(obj_buf, buflen); */
        IS_CURRENT_PE = 21,	/* gi_get_is_current_pe(obj_buf, buflen); */
        GET_EV = 22,		/* gi_get_ev(obj_buf, buflen); */
        GETR_EV = 23,		/* gi_get_rev(obj_buf, buflen); */
        GET_PL = 24,		/* gi_get_pl(obj_buf, buflen); */
        GETN_EV = 25,		/* gi_get_ev_n(i_num);		event by sequence: may not be consecutive pins */
        MEMO_IN = 26,		/* gi_memo_page_in(p_memo_page_pin);		 Returns the length of the new memo page.   */
        MEMO_IN_EV = 27,		/* gi_memo_page_in_by_event(ev_pin);		Returns the length of the new memo page. */
        MEMO_LEN_EV = 28,		/* gi_memo_page_len_by_event(ev_pin);	Returns the length of current memo page len for an event. */
        MEMO_LEN = 29,		/* gi_memo_page_len_by_pointer(p_memo_page_pin);returns the length of a specific memo page. */
        SKIP = 30,		/* gi_skip(foo);        Moves relative to current file position */
        GETC_PE = 31,		// gi_get_con_pe(p_obj_buf, buflen);   Needs a CONNECT id
        SET_POSITION = 32,	// gi_goto_n(n);  1-based position in current key
        GET_POSITION = 33,	// gi_get_n();   Position in current key, starting from 1
        SET_KEY = 34,		// gi_set_key(key, buflen); // key type specified by import
        CURR_KEY = 35,		// gi_get_key(buf, buflen); return NULL if no key
        GO_REC = 36,		// gi_goto_imp_rec (gi_ptr); Move to new record; Pointer has been by gi_get_recptr
        GET_CURR_RECPTR = 37,	// gi_get_imp_recptr(); Returns the implementation's record pointer (context specific)
        BUILD_CIT = 38,		// gi_build_cit (i_pin, EV_MASTER, i_type, p_title, p_page, p_fact, p_description, p_quotes);
        FORMAT_CIT = 39,	// gi_build_cit_page (i_pin, EV_MASTER, buf, buflen);
        GET_PARENTS = 40,	// gi_get_pe_parents(p_pin, 1); returns id of primary relationship
        GETN_PARENTS = 41,	// gi_get_pe_parents_n(n, set_by_name);
        /* Set global preference options. Call before starting the export. */
        SET_OPTS = 42,   // gi_options(set_empty_dates, set_placeholders)
        GETR_PE = 43,     // Get the related person
        ALPHA_INDEX_FIRST = 44, // Get first name in the letter
        ALPHA_INDEX_NEXT = 45, // Get next name in the letter
        GET_EV_DESC = 46, // Get event description
        GET_EV_USER_COUNT = 47,    // $8 user count
        GET_EV_USER_DESC = 48,     // Get unknown description
        GET_EV_MUSER_COUNT = 49,   // $9 user count
        GET_EV_MUSER_DESC = 50,    // Get multi unknown description

        REFRESH_FILE_GLOBALS = 51,  // Refresh file globls e.g. if open somewhere else
        PHOTO_NAME = 52,    // PHOTO(person pin)
        GENIMP_START_TRACE = 53,
        LAST_PIN = 54,      // Get max(presize("PIN_FIELD")) from the database

        PROC_NAME = 55,     // Get proc name
        PREFERENCES_PATH = 56,      // Get path to preferences directory; no tempate required (uses same GLOBALS variablee
        GENIMP_QUERY = 57,  // gi_query (query pointer);
        GET_MATCH = 58,      // gi_get_match(obj_buf, buflen);
        GETN_MATCH = 59,     // gi_get_match_n(n); match_no is 1-based like genp data
        /*
         *	Note on GET_MATCH/GETN_MATCH:
         *	Note that gi_get_match may return a valid pin > 0 even when the match score is 0
         *	This allows for set matches by Given Name only, or Surname only.
         *	The calling application ought to check that matches with score zero are filtered
         *	out (not candidates for matches).
         */
        GET_ANC_CYCLE = 60,     // gi_anc_cycle(n); 1-based ancestor generations
        GET_ANC = 61,           // gi_anc();  Retrieve ancestor within current generation
        GET_DESC_CYCLE = 62,    // gi_desc_cycle(n);  1-based descendant generations
        /// <summary>
        /// 67, not 63: 63 is already PROGRESS_CALLBACK.
        /// </summary>
        GET_DESC = 67,          // gi_get_descx()  Retrieve descendant within current generation
        PROGRESS_CALLBACK = 63, // gi_set_callback(Callback_ptr)

        IS_OPEN = 64,			/* gi_is_open() returns zero if closed */
        CLEAR_CACHE = 65,		/* gi_clear_cache()  If flushing the database cache will help */
    }; // GenapiFunctionCodes Enum

    /// <summary>
    /// KEY_UNDEFINED is 0, so default(GenapiKeyType) and unset fields read as undefined.
    /// </summary>
    public enum GenapiKeyType
    {
        KEY_PIN = 1,			// Indexed by pin
        KEY_MOTHER = 2,			// Children by mother, then by sorted order [EXIM ONLY]
        KEY_FATHER = 3,			// Children by father, then by sorted order
        KEY_NAME = 4,			// PE index by Name [PIN only]
        KEY_REF = 5,			// Reference and Research numbers in the same index
        KEY_META = 6,			// MetaData [PIN only]
        KEY_AFN = 7,			// AFN keys [PIN only]
        KEY_UNDEFINED = 0		// not in PAF or FTM as defined; used as error check
    }; // GenapiKeyType Enum
    /// <summary>
    /// Names share values: D4OK, r4success and FALSE are 0, and r4found and TRUE are 1. A switch
    /// cannot list two aliases as separate cases, and ToString on 0 or 1 may return any of the
    /// aliases.
    /// </summary>
    public enum GenapiReturnCode
    {
        D4OK = 0,               /* no d4 error */
        r4success = 0,          /* Success for an action */
        r4found = 1,            /* current is found */
        r4after = 2,            /* current is after the requested key and a match is not found*/
        r4eof = 3,              /* eof in forward direction */
        r4bof = 4,              /* bof in backwards direction */
        r4bufferTooSmall = 5,   /* the buffer passed in is too small to hold the value retrieved */
        r4HTTPerror = 6,        /* invalid response from the server in client/server environment */
        GEN_UW_FILE_NOPEN = 7,  /* the data file is not open */
        TRUE = 1,
        FALSE = 0
    };  // GenapiReturnCode Enum


    /// <summary>
    /// Values are implicit, starting at 0 in declaration order (FTM2014_VER = 7). Inserting a
    /// member shifts every later value, and 0 (the default) is FTM_UNDEFINED_VER.
    /// </summary>
    public enum FTM_VER_ENUM
    {
        FTM_UNDEFINED_VER,
        FTM2008_VER,
        FTM2008_SE_P,
        FTM2009_VER,
        FTM2010_VER,
        FTM2011_VER,
        FTM2012_VER,
        FTM2014_VER
    };
    public enum FACT_REL_ENUM
    {
        UNDEFINED = 0,
        FACT = 1,
        RELATIONSHIP = 2
    }
    /// <summary>
    /// Bit values: CHILDREN 1, EVENTS 2, RELATIONSHIPS 4, and ALL = 1|2|4 = 7, with BASIC 0 meaning
    /// none. There is no [Flags], so ToString of a combination such as 3 prints "3".
    /// </summary>
    public enum getPersonType
    {
        CHILDREN = 1,
        EVENTS = 2,
        RELATIONSHIPS = 4,
        ALL = 7,
        BASIC = 0
    }
}
