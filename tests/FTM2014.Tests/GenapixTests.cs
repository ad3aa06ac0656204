/*
 * Drives the plug-in through GenapixClass.genapix the way a caller would. Each test writes a
 * request, either a file path or a ProgenyGenapix XML envelope, into a zero-filled char buffer and
 * passes a GenapiFunctionCodes value. It then checks the returned GenapiReturnCode and the answer
 * text left in that buffer. Call, Env, Person, At and Id wrap this round trip, Open loads the
 * sample tree, and Ged writes small GEDCOM files for edge cases. xUnit builds a new GenapixTests,
 * and so a new GenapixClass, for every test, but within a test many assertions depend on state
 * kept between calls: the open file, the current record in name order, and walks over events,
 * children, parents, matches and citations.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using FTM2014;
using Microsoft.Win32;
using NFTMfile;
using Xunit;
using static NFTMfile.GenapiFunctionCodes;
using static NFTMfile.GenapiReturnCode;

// Each job of the plug-in through GenapixClass.genapix, as the charting program calls it, on examples/family.ged.
// In that tree person 3 is John Hartley: facts 11 (cited Name), 13 and 14 (Births), 15 (Occupation), citations 1-3.
public class GenapixTests
{
    /// <summary>
    /// Resolved against the test run's base directory, so family.ged must be copied beside the test
    /// assembly for every test that calls Open.
    /// </summary>
    static readonly string Family = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "family.ged");
    /// <summary>
    /// A new one per test instance; state left by earlier genapix calls in the same test, such as
    /// the current person or record, carries into later calls.
    /// </summary>
    readonly GenapixClass m_genapix = new GenapixClass();

    (GenapiReturnCode code, string answer) Call(GenapiFunctionCodes func, string request = "")
    {
        // Filled with '\0' chars; whatever the request does not fill stays '\0', and the answer's
        // end is found the same way on return.
        char[] buf = new char[65536];
        // Throws if the request is longer than the buffer; every request here is far shorter.
        request.CopyTo(0, buf, 0, request.Length);
        // buflen is the whole array, so an answer may use all 65536 chars; the array goes by ref
        // and is read back after the call.
        GenapiReturnCode code = (GenapiReturnCode)m_genapix.genapix((int)func, ref buf, buf.Length);
        // Trailing '\0' padding is dropped, and the int result is cast back so tests can compare
        // it with GenapiReturnCode members.
        return (code, new string(buf).TrimEnd('\0'));
    }

    /// <summary>
    /// The envelope most requests use; OneCitation instead builds requests with person directly
    /// under ProgenyGenapix.
    /// </summary>
    static string Env(string inner) { return "<ProgenyGenapix><persons>" + inner + "</persons></ProgenyGenapix>"; }
    /// <summary>
    /// Person(3) gives &lt;ProgenyGenapix&gt;&lt;persons&gt;&lt;person
    /// id="3"&gt;&lt;/person&gt;&lt;/persons&gt;&lt;/ProgenyGenapix&gt;; inner lets a test name an
    /// event inside that person.
    /// </summary>
    static string Person(int id, string inner = "") { return Env("<person id=\"" + id + "\">" + inner + "</person>"); }

    // The text of the first node at xpath in an answer, null when there is none.
    static string At(string answer, string xpath)
    {
        XmlDocument doc = new XmlDocument();
        // LoadXml throws on text that is not XML, so At is used only on answers expected to be
        // XML, never on the plain OK or Done replies.
        doc.LoadXml(answer);
        XmlNode node = doc.SelectSingleNode(xpath);
        // For an attribute xpath, InnerText is the attribute's value, which is how ids and counts
        // are read.
        return node == null ? null : node.InnerText;
    }
    /// <summary>
    /// A zero reply, as the tests check it, is a person with id "0".
    /// </summary>
    static string Id(string answer) { return At(answer, "/ProgenyGenapix/persons/person/@id"); }

    /// <summary>
    /// The open answer is the bare text OK, not XML, so it is compared whole.
    /// </summary>
    void Open() { Assert.Equal((D4OK, "OK"), Call(GENIMP_OPEN, Family)); }

    // A GEDCOM file in the temp folder holding the given records.
    static string Ged(string records)
    {
        // A fresh GUID name on each call keeps tests from sharing a file.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ged");
        // The stub reader rejects a file whose first line is not "0 HEAD", and each record passed
        // must end in a newline; Ged("") gives a file with no people at all.
        File.WriteAllText(path, "0 HEAD\n" + records + "0 TRLR\n");
        return path;
    }

    [Fact]
    public void OpenCheckCloseAndOpenAgain()
    {
        Open();
        Assert.Equal(D4OK, Call(IS_OPEN).code);
        Assert.Equal(D4OK, Call(GENIMP_CLOSE).code);
        // After a close, IS_OPEN answers GEN_UW_FILE_NOPEN, while other requests return r4after.
        Assert.Equal(GEN_UW_FILE_NOPEN, Call(IS_OPEN).code);
        Assert.Equal(r4after, Call(TOT_INDIV).code);
        // Reopening after a close must load the tree again: all 7 people are counted.
        Open();
        Assert.Equal("7", At(Call(TOT_INDIV).answer, "//total"));
    }

    [Fact]
    public void MissingFileIsNotOpened()
    {
        // A missing path is reported, not thrown: the code is GEN_UW_FILE_NOPEN and the answer
        // carries the exception type and names the GetDataService call that failed.
        var r = Call(GENIMP_OPEN, "nowhere.ged");
        Assert.Equal(GEN_UW_FILE_NOPEN, r.code);
        Assert.Contains("FileNotFoundException", r.answer);
        Assert.EndsWith("'GetDataService' failed", r.answer);
        Assert.Equal(GEN_UW_FILE_NOPEN, Call(IS_OPEN).code);

        Open();
        // A failed open after a good one must not keep the earlier file; IS_OPEN reports no file
        // afterwards.
        Assert.Equal(GEN_UW_FILE_NOPEN, Call(GENIMP_OPEN, "nowhere.ged").code);
        Assert.Equal(GEN_UW_FILE_NOPEN, Call(IS_OPEN).code);
    }

    [Fact]
    public void AnotherFileForgetsThePersonOfTheFirst()
    {
        Open();
        // Makes person 3 of family.ged current before switching files.
        Call(GET_PEP, Person(3));
        // The new file also has a person 3, who has no facts and so no citations.
        Assert.Equal((D4OK, "OK"), Call(GENIMP_OPEN, Ged("0 @I1@ INDI\n0 @I2@ INDI\n0 @I3@ INDI\n1 NAME Solo /Person/\n")));
        // Answered from the new file's person 3, which gives the zero reply with r4after; the
        // person found in family.ged would instead have citations to list.
        var r = Call(GET_FO, Person(3));
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));
    }

    [Fact]
    public void CallsBeforeOpenAnswerAfterButThoseAllowed()
    {
        // Before any open, person requests return r4after with the text Done, and close and
        // default person return r4after too.
        Assert.Equal((r4after, "Done"), Call(GET_PEP, Person(3)));
        Assert.Equal(r4after, Call(GENIMP_CLOSE).code);
        Assert.Equal(r4after, Call(DEFAULT_INDIV).code);
        // Starting a trace needs no open file.
        Assert.Equal((D4OK, "Done"), Call(GENIMP_START_TRACE));
    }

    [Fact]
    public void PersonById()
    {
        Open();
        var r = Call(GET_PEP, Person(3));
        Assert.Equal(D4OK, r.code);
        string p = "/ProgenyGenapix/persons/person";
        Assert.Equal("John", At(r.answer, p + "/name/given"));
        Assert.Equal("Hartley", At(r.answer, p + "/name/family"));
        Assert.Equal("male", At(r.answer, p + "/gender"));
        // Event ids are fact ids, numbered across the whole file in reading order; 13 is the first
        // of person 3's two births.
        string birth = p + "/event[@id='13']";
        Assert.Equal("Birth", At(r.answer, birth + "/type"));
        // val is the fact type's number; the stub's table gives BIRT the number 2.
        Assert.Equal("2", At(r.answer, birth + "/type/@val"));
        // A date with no ABT, BEF or similar prefix reports modifier none, and the month comes
        // back as a number.
        Assert.Equal("12 6 1875 none", string.Join(" ", new[] { "day", "month", "year", "modifier" }.Select(d => At(r.answer, birth + "/date/" + d))));
        Assert.Equal("Leeds, Yorkshire, England", At(r.answer, birth + "/place"));
        Assert.Equal("1", At(r.answer, birth + "/@citations"));
        Assert.Equal("Clerk", At(r.answer, p + "/event[@id='15']/text"));
        Assert.Equal("male", At(r.answer, p + "/parent[@id='1']/gender"));
        Assert.Equal("female", At(r.answer, p + "/parent[@id='2']/gender"));
        // The first child listed is person 7.
        Assert.Equal("7", At(r.answer, p + "/child/@id"));
        // Relationship 3 names the other partner, person 6, under a Spouse element, the nature of
        // a family with a MARR line.
        Assert.Equal("6", At(r.answer, p + "/relationship[@id='3']/Spouse/@id"));
        // The marriage fact of relationship 3 is listed among the person's events, tagged with the
        // relationship id and the spouse.
        Assert.Equal("1898", At(r.answer, p + "/event[relationship/@id='3']/date/year"));
        Assert.Equal("6", At(r.answer, p + "/event[relationship/@id='3']/spouse/@id"));

        r = Call(GET_PEP, Person(1));
        // The suffix is the text after the second slash of the GEDCOM NAME; "A /B/ Sr." gives Sr.
        Assert.Equal("Sr.", At(r.answer, p + "/name/suffix"));
        // Date prefixes ABT and BEF come through as the modifier.
        Assert.Equal("ABT", At(r.answer, p + "/event[type='Birth']/date/modifier"));
        Assert.Equal("BEF", At(r.answer, p + "/event[type='Death']/date/modifier"));
    }

    [Fact]
    public void UnknownPersonGivesZeroReply()
    {
        Open();
        // 99 is beyond the 7 people, so the reply is r4after with a person of id 0.
        var r = Call(GET_PEP, Person(99));
        Assert.Equal(r4after, r.code);
        Assert.Equal("0", Id(r.answer));
    }

    [Fact]
    public void NameSexAndUidFactsHiddenUnlessCitedAndFirstOfATypePreferred()
    {
        Open();
        string william = Call(GET_PEP, Person(1)).answer;
        // Person 1's Name, Sex and _UID facts are uncited, so none appears as an event.
        Assert.Null(At(william, "//event[type='Name' or type='Sex' or type='_UID']"));
        string john = Call(GET_PEP, Person(3)).answer;
        // Person 3's Name fact 11 has a citation, so it is shown, with the raw GEDCOM value,
        // slashes included.
        Assert.Equal("John /Hartley/", At(john, "//event[@id='11' and type='Name']/text"));
        Assert.Null(At(john, "//event[type='Sex']"));
        // FactManager.GetPreferred keeps the first fact of each type in file order, so birth 13 is
        // marked preferred and birth 14 carries no preferred attribute.
        Assert.Equal("True", At(john, "//event[@id='13']/@preferred"));
        Assert.Null(At(john, "//event[@id='14']/@preferred"));
    }

    [Fact]
    public void HowManyPeople()
    {
        Open();
        Assert.Equal("7", At(Call(TOT_INDIV).answer, "/ProgenyGenapix/persons/total"));
        // LAST_PIN equals the count because the stub numbers people 1 to 7 without gaps.
        Assert.Equal("7", At(Call(LAST_PIN).answer, "/ProgenyGenapix/persons/total"));
    }

    [Fact]
    public void DefaultIndividualIsTheFirstOfTheFile()
    {
        Open();
        var r = Call(DEFAULT_INDIV);
        Assert.Equal(D4OK, r.code);
        // Person 1 is the first INDI record in the file.
        Assert.Equal("William", At(r.answer, "//person[@id='1']/name/given"));
    }

    [Fact]
    public void WalkInNameOrderWithItsBounds()
    {
        Open();
        var r = Call(GET_FIRST_SURNAME);
        Assert.Equal((D4OK, "4"), (r.code, Id(r.answer)));
        // Stepping back from the first record gives r4bof.
        Assert.Equal(r4bof, Call(GETP_PE).code);
        string order = "4";
        // GETN_PE moves one place on in name order until it stops answering D4OK.
        while ((r = Call(GETN_PE)).code == D4OK)
            order += " " + Id(r.answer);
        // Baker, Clarke, Hartley with no given name, George, John and William Hartley, Moore
        Assert.Equal("4 2 5 7 3 1 6", order);
        // Running past the end gives r4eof, and the current record stays on the last one, person
        // 6.
        Assert.Equal(r4eof, r.code);
        Assert.Equal("6", Id(Call(GETC_PE).answer));
        Assert.Equal("1", Id(Call(GETP_PE).answer));
        // recno counts from 0 in name order: 0 is person 4, 1 is person 2, 2 is person 5.
        Assert.Equal("5", Id(Call(GETR_PE, Env("<person recno=\"2\"/>")).answer));
        // recno 7 is one past the last index, 6, so the reply is r4after with id 0.
        r = Call(GETR_PE, Env("<person recno=\"7\"/>"));
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));
        // GETF_PEN goes back to the first record, person 4.
        Assert.Equal("4", Id(Call(GETF_PEN).answer));

        // With an empty file opened over family.ged there is no first record: r4eof and id 0.
        Assert.Equal((D4OK, "OK"), Call(GENIMP_OPEN, Ged("")));
        r = Call(GET_FIRST_SURNAME);
        Assert.Equal((r4eof, "0"), (r.code, Id(r.answer)));
    }

    [Fact]
    public void MoveInNameOrder()
    {
        Open();
        // currentRecord is the same 0-based index in name order as recno, so 3 is person 7.
        Assert.Equal(D4OK, Call(GO_REC, Env("<currentRecord>3</currentRecord>")).code);
        Assert.Equal("7", Id(Call(GETC_PE).answer));
        // Skipping 2 from index 3 lands on index 5.
        Assert.Equal(D4OK, Call(SKIP, Env("<skip>2</skip>")).code);
        Assert.Equal("5", At(Call(GET_CURR_RECPTR).answer, "//currentRecord"));
        // Position is index over count, 5/7; both sides format the double with the current
        // culture.
        Assert.Equal((5.0 / 7).ToString(), At(Call(GET_POSITION).answer, "//position"));
        // 0.5 × 7 = 3.5 lands on index 3, so the fraction is cut down, not rounded to 4.
        Assert.Equal(D4OK, Call(SET_POSITION, Env("<position>0.5</position>")).code);
        Assert.Equal("3", At(Call(GET_CURR_RECPTR).answer, "//currentRecord"));
        // Index 8 is past the last index, 6, and gives r4eof, unlike the r4after that GETR_PE
        // gives for an index out of range.
        Assert.Equal(r4eof, Call(GO_REC, Env("<currentRecord>8</currentRecord>")).code);
    }

    [Fact]
    public void FindByNameGivesThatPersonOrTheNext()
    {
        Open();
        string name = "<person><name><given>{0}</given><family>{1}</family></name></person>";
        Assert.Equal("3", Id(Call(GET_PEN, Env(string.Format(name, "John", "Hartley"))).answer));
        // Neither case nor a full given name is needed: this name sorts just before person 3, who
        // is returned at recno 4.
        var r = Call(GET_PEN, Env(string.Format(name, "Jo", "hartley")));
        Assert.Equal("3", Id(r.answer));
        Assert.Equal("4", At(r.answer, "//person/@recno"));
        // A name sorting after everyone gives r4eof.
        Assert.Equal(r4eof, Call(GET_PEN, Env(string.Format(name, "Zed", "Zzz"))).code);
        // An empty given name with the surname finds person 5, who has no given name and sorts
        // first of that surname.
        Assert.Equal("5", Id(Call(GET_PEN, Env(string.Format(name, "", "Hartley"))).answer));
    }

    [Fact]
    public void SearchByName()
    {
        Open();
        // Given names match without regard to case: JO finds only person 3.
        Assert.Equal(D4OK, Call(GENIMP_QUERY, Env("<person><name><given>JO</given></name></person>")).code);
        Assert.Equal("3", Id(Call(GET_MATCH).answer));
        Assert.Equal(r4eof, Call(GETN_MATCH).code);

        // Given and family parts both match as substrings: "o" and "hart" find persons 3 and 7,
        // returned in id order, though 7 comes before 3 in name order.
        Call(GENIMP_QUERY, Env("<person><name><given>o</given><family>hart</family></name></person>"));
        Assert.Equal("3", Id(Call(GET_MATCH).answer));
        Assert.Equal("7", Id(Call(GETN_MATCH).answer));
        Assert.Equal(r4eof, Call(GETN_MATCH).code);

        // An extra empty child element does not narrow the match.
        Assert.Equal(D4OK, Call(GENIMP_QUERY, Env("<person><name><given>JO</given></name><child/></person>")).code);
        Assert.Equal("3", Id(Call(GET_MATCH).answer));
    }

    [Fact]
    public void EventsThenRelationships()
    {
        Open();
        // GET_EV starts the walk over person 3's events, and GETN_EV is passed the person again at
        // each step.
        var r = Call(GET_EV, Person(3));
        string seen = At(r.answer, "//event/@id");
        while ((r = Call(GETN_EV, Person(3))).code == D4OK)
            seen += " " + (At(r.answer, "//person/event/@id") ?? "rel" + At(r.answer, "//person/relationship/@id"));
        Assert.Equal("11 13 14 15 30 rel3", seen);
        // The walk ends with r4after, not r4eof.
        Assert.Equal(r4after, r.code);
        // GET_EV starts again from the first event.
        Assert.Equal("11", At(Call(GET_EV, Person(3)).answer, "//event/@id"));
    }

    [Fact]
    public void Parents()
    {
        Open();
        // The father comes first, then GETN_PARENTS gives the mother, then r4after.
        var r = Call(GET_PARENTS, Person(3));
        Assert.Equal("William", At(r.answer, "//person[@id='1']/name/given"));
        Assert.Equal("Mary", At(Call(GETN_PARENTS).answer, "//person[@id='2']/name/given"));
        Assert.Equal(r4after, Call(GETN_PARENTS).code);
    }

    [Fact]
    public void ChildrenOfTheMotherAndOfTheFather()
    {
        Open();
        // The whole answer for person 5 is fed back as the request for the calls that follow.
        string child = Call(GET_PEP, Person(5)).answer;
        // GET_PEF lists the children of person 5's father, 3 and then 5 itself; GETN_PE steps
        // through this list, not the name order.
        Assert.Equal("3", Id(Call(GET_PEF, child).answer));
        Assert.Equal("5", Id(Call(GETN_PE).answer));
        Assert.Equal(r4after, Call(GETN_PE).code);

        // The mother's only child is 5, so the next step ends with r4after.
        var r = Call(GET_PEM, child);
        Assert.Equal((D4OK, "5"), (r.code, Id(r.answer)));
        Assert.Equal(r4after, Call(GETN_PE).code);

        // Person 1 has no mother, so the reply is r4after with id 0.
        r = Call(GET_PEM, Call(GET_PEP, Person(1)).answer);
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));
    }

    [Fact]
    public void PhotoPrimaryElseFirstElseNone()
    {
        Open();
        Assert.Equal("william.jpg", At(Call(PHOTO_NAME, Person(1)).answer, "//person[@id='1']/photo"));
        Assert.Equal("john.jpg", At(Call(PHOTO_NAME, Person(3)).answer, "//person[@id='3']/photo"));
        // Person 2 has no photo and gets the zero reply.
        var r = Call(PHOTO_NAME, Person(2));
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));
    }

    [Fact]
    public void PersonNotes()
    {
        Open();
        // The note's CONT line becomes \n, and the length attribute counts the text's chars,
        // newline included.
        string text = "William kept a loom in the cellar\nof the house on Marsh Lane.";
        var r = Call(MEMO_IN, Person(1));
        Assert.Equal(text, At(r.answer, "//person[@id='1']/notes"));
        Assert.Equal(text.Length.ToString(), At(r.answer, "//notes/@length"));
        // A person with no notes reports length 0.
        Assert.Equal("0", At(Call(MEMO_LEN, Person(2)).answer, "//notes/@length"));
    }

    [Fact]
    public void FactRelationshipAndPersonNotes()
    {
        Open();
        // With an event id, the notes are that fact's.
        var r = Call(MEMO_IN_EV, Person(3, "<event id=\"13\"/>"));
        Assert.Equal("The family Bible gives the twelfth.", At(r.answer, "//event[@id='13']/notes"));
        // The type relationship makes id 1 a relationship id, so this reads the notes of
        // relationship 1, not fact 1.
        r = Call(MEMO_LEN_EV, Person(1, "<event id=\"1\"><type>relationship</type></event>"));
        Assert.Equal("Married at the parish church of St Peter.", At(r.answer, "//event[@id='1']/notes"));
        // With no event, the person's own note is returned.
        r = Call(MEMO_IN_EV, Person(3));
        Assert.Equal((D4OK, "John moved to York in 1899."), (r.code, At(r.answer, "//person/notes")));
        // An event id the person does not have gives r4after.
        Assert.Equal(r4after, Call(MEMO_IN_EV, Person(3, "<event id=\"999\"/>")).code);
    }

    [Fact]
    public void CitationsOfAFactThenOfAllFacts()
    {
        Open();
        // With an event id, only that fact's citations are walked; fact 13 has one, citation 2.
        var r = Call(GET_FO, Person(3, "<event id=\"13\"/>"));
        Assert.Equal(D4OK, r.code);
        string c = "//person[@id='3']/event[@id='13']/citation[@id='2']";
        // formatted is Citation.ToString: author, title, publisher name, location and date, then
        // the page, joined by commas with empty parts skipped; the three publisher parts come from
        // splitting a PUBL value of the form "Name: ...; Location: ...; Date: ...".
        Assert.Equal("Church of England, Parish Registers of Leeds, Thoresby Society, Leeds, 1891, Births 1875, p. 14",
                     At(r.answer, c + "/formatted"));
        // detail is the citation's PAGE, and text is its DATA TEXT.
        Assert.Equal("Births 1875, p. 14", At(r.answer, c + "/detail"));
        Assert.Equal("John, son of William Hartley, weaver, and Mary his wife.", At(r.answer, c + "/text"));
        // comment is the source's NOTE, and call_no is the CALN under its REPO link.
        Assert.Equal("Church of England|Parish Registers of Leeds|Transcribed volumes, indexed by year.|LDS 942.74",
                     string.Join("|", new[] { "author", "title", "comment", "call_no" }.Select(e => At(r.answer, c + "/source/" + e))));
        Assert.Equal("Thoresby Society|1891|Leeds",
                     string.Join("|", new[] { "publisher", "date", "location" }.Select(e => At(r.answer, c + "/source/publish/" + e))));
        Assert.Equal("Calverley Street, Leeds LS1 3AB|library@example.org|Leeds Central Library|+44 113 378 5005",
                     string.Join("|", new[] { "address", "email", "name", "phone" }.Select(e => At(r.answer, c + "/source/repository/" + e))));
        // Fact 13 has no second citation.
        Assert.Equal(r4after, Call(GETN_FO).code);

        // Without an event, the walk covers every fact's citations in turn, 1, 2, 3, and ends with
        // the zero reply.
        string seen = At(Call(GET_FO, Person(3)).answer, "//citation/@id");
        while ((r = Call(GETN_FO)).code == D4OK)
            seen += " " + At(r.answer, "//citation/@id");
        Assert.Equal("1 2 3", seen);
        Assert.Equal("0", Id(r.answer));
    }

    [Fact]
    public void OneCitation()
    {
        Open();
        // Here person sits directly under ProgenyGenapix, without the persons element that Env
        // adds.
        string request = "<ProgenyGenapix><person id=\"3\"><event id=\"15\">{0}</event></person></ProgenyGenapix>";
        var r = Call(BUILD_CIT, string.Format(request, "<citation id=\"3\"/>"));
        // BUILD_CIT returns the one citation named, under its fact.
        Assert.Equal((D4OK, "Census 1901, folio 3"), (r.code, At(r.answer, "//event[@id='15']/citation[@id='3']/detail")));
        Assert.Equal("3", At(Call(FORMAT_CIT, string.Format(request, "<citation id=\"3\"/>")).answer, "//citation/@id"));
        // With no citation named, the reply is r4after with id 0.
        r = Call(FORMAT_CIT, string.Format(request, ""));
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));
        // With no person element, the citation has no person to be looked up in.
        r = Call(BUILD_CIT, "<ProgenyGenapix><event id=\"15\"><citation id=\"3\"/></event></ProgenyGenapix>");
        Assert.Equal((r4after, "0"), (r.code, Id(r.answer)));

        // A citation of any fact is looked up for the person asked, not the one before.
        request = "<ProgenyGenapix><person id=\"{0}\"><event><citation id=\"2\"/></event></person></ProgenyGenapix>";
        // An event without an id lets the citation be found on any of person 3's facts, and the
        // answer names the fact, 13.
        r = Call(FORMAT_CIT, string.Format(request, 3));
        Assert.Equal((D4OK, "13"), (r.code, At(r.answer, "//person[@id='3']/event[citation/@id='2']/@id")));
        Call(GET_FO, Person(3));
        // Even after GET_FO has walked person 3, a request for person 1, who has no citation 2,
        // gets r4after and an empty answer rather than person 3's citation.
        Assert.Equal((r4after, ""), Call(FORMAT_CIT, string.Format(request, 1)));
    }

    [Fact]
    public void SearchKey()
    {
        Open();
        Call(SET_KEY, Env("<key>4</key>"));
        Assert.Equal("4", At(Call(CURR_KEY).answer, "//key"));
        Call(SET_KEY, Env("<key>3</key>"));
        // A key of 3 is not reported back as 3: CURR_KEY gives 1 afterwards.
        Assert.Equal("1", At(Call(CURR_KEY).answer, "//key"));
    }

    [Fact]
    public void OtherCodes()
    {
        Open();
        // These two codes succeed with the plain reply Done.
        Assert.Equal((D4OK, "Done"), Call(IS_CURRENT_PE, Person(3)));
        Assert.Equal((D4OK, "Done"), Call(AUTHOR));
    }

    [Fact]
    public void AnswerCutAtBuflenPaddedAndExceptionsCaught()
    {
        char[] buf = new char[300];
        // The request fills only the first chars of a 300-char buffer.
        Family.CopyTo(0, buf, 0, Family.Length);
        Assert.Equal((int)D4OK, m_genapix.genapix((int)GENIMP_OPEN, ref buf, buf.Length));
        Assert.Equal("OK", new string(buf, 0, 2));
        // OK overwrites the path, and every char after it is cleared, so nothing of the request is
        // left in the buffer.
        Assert.All(buf.Skip(2), ch => Assert.Equal('\0', ch));

        buf = new char[30];
        // buflen 20 is shorter than the array of 30.
        m_genapix.genapix((int)TOT_INDIV, ref buf, 20);
        Assert.Equal("<ProgenyGenapix ver=", new string(buf, 0, 20));
        // The answer is cut at buflen chars, and nothing is written beyond it.
        Assert.All(buf.Skip(20), ch => Assert.Equal('\0', ch));

        // A non-numeric id raises a FormatException inside the plug-in; it comes back in the
        // answer with r4after instead of escaping genapix.
        var r = Call(GET_PEP, Env("<person id=\"x\"/>"));
        Assert.Equal(r4after, r.code);
        Assert.StartsWith("Type System.FormatException, \"", r.answer);
    }

    [Fact]
    public void LocateFamilyTreeMakerInTheRegistry()
    {
        string key = @"applications\ftm.exe";
        // A registration of ftm.exe's open command under HKEY_CLASSES_ROOT, made for this test;
        // writing it needs registry write access on the machine.
        Registry.ClassesRoot.CreateSubKey(key + @"\shell\Open\Command").SetValue("", @"C:\Program Files\FTM\ftm.exe");
        try
        {
            Assert.True(m_genapix.loadFTMdlls());
        }
        finally
        {
            // Removed even when the assertion fails, so the check below sees no key.
            Registry.ClassesRoot.DeleteSubKeyTree(key);
        }
        // With the key gone the lookup must fail, which assumes the machine has no such
        // registration of its own.
        Assert.False(m_genapix.loadFTMdlls());
    }

    [Fact]
    public void DumpAssembliesFollowsReferences()
    {
        Assembly asm = typeof(GenapixClass).Assembly;
        MemoryStream ms = new MemoryStream();
        StreamWriter writer = new StreamWriter(ms);
        m_genapix.dumpAssemblies(ref asm, ref writer, 0);
        writer.Flush();
        string dump = System.Text.Encoding.UTF8.GetString(ms.ToArray());
        Assert.StartsWith("Assembly FTM2014,", dump);
        Assert.Contains("Module " + asm.Location, dump);
        // Referenced assemblies appear one tab deeper than the assembly that refers to them.
        Assert.Contains("\tAssembly MyFamily.Shared,", dump);
        // mscorlib is left out of the dump.
        Assert.DoesNotContain("mscorlib", dump);

        // An assembly that refers to one that is nowhere to be found.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // AssemblyBuilderAccess.Save and AssemblyBuilder.Save exist only on .NET Framework.
        AssemblyBuilder missing = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Missing"), AssemblyBuilderAccess.Save, dir);
        // Missing is never saved, so no Missing.dll exists for the reference to resolve to.
        Type baseType = missing.DefineDynamicModule("Missing", "Missing.dll").DefineType("M", TypeAttributes.Public).CreateType();
        AssemblyBuilder referrer = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Referrer"), AssemblyBuilderAccess.Save, dir);
        // Type R derives from M, so Referrer.dll records a reference to Missing.
        referrer.DefineDynamicModule("Referrer", "Referrer.dll").DefineType("R", TypeAttributes.Public, baseType).CreateType();
        referrer.Save("Referrer.dll");
        asm = Assembly.LoadFile(Path.Combine(dir, "Referrer.dll"));
        // MemoryStream.SetLength(0) also moves the position back to 0, so the second dump is
        // written from the start.
        ms.SetLength(0);
        m_genapix.dumpAssemblies(ref asm, ref writer, 0);
        writer.Flush();
        // A reference that cannot be loaded is reported in the dump, not thrown.
        Assert.Contains("Ref Assembly Missing, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null failed to Load", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
    }
}
