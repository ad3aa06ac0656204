// Stand-in for Family Tree Maker's data service: reads a GEDCOM 5.5.1 file (UTF-8) where FTM opens its own
// database. Each kind of record is numbered 1, 2, 3... in file order; a person's PID is its cross-reference number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MyFamily.Shared.Interfaces;

namespace MyFamily.Shared.ReadWrite
{
    class GedLine
    {
        public int m_level;
        public string m_xref, m_tag, m_value;
        public List<GedLine> m_kids = new List<GedLine>();

        public GedLine Kid(string tag) { return m_kids.Find(k => k.m_tag == tag); }
        public string Val(string tag) { GedLine k = Kid(tag); return k == null ? null : k.m_value; }
    }

    public class GedcomDataService : IDataService
    {
        static readonly string[] s_months = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        static readonly Dictionary<string, FactType> s_factTypes = new Dictionary<string, FactType>
        {
            { "NAME", new FactType(1, "Name") }, { "BIRT", new FactType(2, "Birth") }, { "CHR", new FactType(3, "Christening") },
            { "DEAT", new FactType(4, "Death") }, { "BURI", new FactType(5, "Burial") }, { "CREM", new FactType(6, "Cremation") },
            { "ADOP", new FactType(7, "Adoption") }, { "BAPM", new FactType(8, "Baptism") }, { "BARM", new FactType(9, "Bar Mitzvah") },
            { "BASM", new FactType(10, "Bas Mitzvah") }, { "BLES", new FactType(11, "Blessing") }, { "CHRA", new FactType(12, "Adult Christening") },
            { "CONF", new FactType(13, "Confirmation") }, { "FCOM", new FactType(14, "First Communion") }, { "ORDN", new FactType(15, "Ordination") },
            { "NATU", new FactType(16, "Naturalization") }, { "EMIG", new FactType(17, "Emigration") }, { "IMMI", new FactType(18, "Immigration") },
            { "CENS", new FactType(19, "Census") }, { "PROB", new FactType(20, "Probate") }, { "WILL", new FactType(21, "Will") },
            { "GRAD", new FactType(22, "Graduation") }, { "RETI", new FactType(23, "Retirement") }, { "EVEN", new FactType(24, "Event") },
            { "CAST", new FactType(25, "Caste") }, { "DSCR", new FactType(26, "Description") }, { "EDUC", new FactType(27, "Education") },
            { "IDNO", new FactType(28, "ID Number") }, { "NATI", new FactType(29, "Nationality") }, { "NCHI", new FactType(30, "Number of Children") },
            { "NMR", new FactType(31, "Number of Marriages") }, { "OCCU", new FactType(32, "Occupation") }, { "PROP", new FactType(33, "Property") },
            { "RELI", new FactType(34, "Religion") }, { "RESI", new FactType(35, "Residence") }, { "SSN", new FactType(36, "Social Security Number") },
            { "TITL", new FactType(37, "Title") }, { "FACT", new FactType(38, "Fact") }, { "SEX", new FactType(48, "Sex") },
            { "MARR", new FactType(50, "Marriage") }, { "ANUL", new FactType(51, "Annulment") }, { "DIV", new FactType(52, "Divorce") },
            { "DIVF", new FactType(53, "Divorce Filed") }, { "ENGA", new FactType(54, "Engagement") }, { "MARB", new FactType(55, "Marriage Banns") },
            { "MARC", new FactType(56, "Marriage Contract") }, { "MARL", new FactType(57, "Marriage License") }, { "MARS", new FactType(58, "Marriage Settlement") },
        };

        Dictionary<string, GedLine> m_records = new Dictionary<string, GedLine>();
        Dictionary<string, Person> m_persons = new Dictionary<string, Person>();
        Dictionary<string, Relationship> m_families = new Dictionary<string, Relationship>();
        Dictionary<string, MasterSource> m_sources = new Dictionary<string, MasterSource>();
        Dictionary<string, Repository> m_repositories = new Dictionary<string, Repository>();
        Dictionary<string, Place> m_places = new Dictionary<string, Place>();
        Dictionary<string, FactType> m_userTypes = new Dictionary<string, FactType>();
        int m_factNo, m_citationNo, m_noteNo;

        public string FileName { get; private set; }
        public PersonList People { get; private set; }

        public GedcomDataService(string fileName)
        {
            FileName = fileName;
            People = new PersonList();
            List<GedLine> records = Parse(fileName);

            foreach (GedLine r in records)
            {
                if (r.m_xref == null)
                    continue;
                m_records[r.m_xref] = r;
                switch (r.m_tag)
                {
                    case "INDI":
                        Person p = new Person { ID = (PersonID)(m_persons.Count + 1), PID = (PersonID)Number(r.m_xref) };
                        m_persons[r.m_xref] = p;
                        People.m_items.Add(p);
                        break;
                    case "FAM":
                        m_families[r.m_xref] = new Relationship { ID = (RelationshipID)(m_families.Count + 1) };
                        break;
                    case "SOUR":
                        m_sources[r.m_xref] = new MasterSource { ID = m_sources.Count + 1 };
                        break;
                    case "REPO":
                        m_repositories[r.m_xref] = new Repository { ID = m_repositories.Count + 1, Name = r.Val("NAME"),
                            Address = r.Val("ADDR"), Phone = r.Val("PHON"), Email = r.Val("EMAIL") };
                        break;
                }
            }
            foreach (GedLine r in records)
            {
                if (r.m_tag == "SOUR" && r.m_xref != null)
                    ReadSource(r, m_sources[r.m_xref]);
                else if (r.m_tag == "INDI")
                    ReadPerson(r, m_persons[r.m_xref]);
                else if (r.m_tag == "FAM")
                    ReadFamily(r, m_families[r.m_xref]);
            }
        }

        // The file is read whole when opened: nothing is held open.
        public void Dispose()
        {
        }

        // Lines "level [@xref@] TAG [value]" into a tree of records; CONT and CONC join into the value above.
        static List<GedLine> Parse(string fileName)
        {
            List<GedLine> records = new List<GedLine>();
            List<GedLine> open = new List<GedLine>();
            Regex lineRx = new Regex(@"^(\d+)\s+(?:(@[^@]+@)\s+)?(\S+)(?: (.*))?$");

            foreach (string raw in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                string s = raw.TrimStart();
                if (s.Length == 0)
                    continue;
                Match m = lineRx.Match(s);
                if (!m.Success || (records.Count == 0 && s.TrimEnd() != "0 HEAD"))
                    throw new FormatException(fileName + ": not a GEDCOM file at \"" + raw + "\"");
                GedLine line = new GedLine { m_level = int.Parse(m.Groups[1].Value), m_xref = m.Groups[2].Success ? m.Groups[2].Value : null,
                                             m_tag = m.Groups[3].Value, m_value = m.Groups[4].Value };
                if (line.m_level > open.Count)
                    throw new FormatException(fileName + ": level out of order at \"" + raw + "\"");
                if ((line.m_tag == "CONT" || line.m_tag == "CONC") && line.m_level > 0)
                {
                    open[line.m_level - 1].m_value += (line.m_tag == "CONT" ? "\n" : "") + line.m_value;
                    continue;
                }
                open.RemoveRange(line.m_level, open.Count - line.m_level);
                if (line.m_level == 0)
                    records.Add(line);
                else
                    open[line.m_level - 1].m_kids.Add(line);
                open.Add(line);
            }
            return records;
        }

        static int Number(string xref)
        {
            Match m = Regex.Match(xref, @"\d+");
            return m.Success ? int.Parse(m.Value) : 0;
        }

        // The text of a line, or of the record it points to.
        GedLine Target(GedLine line)
        {
            GedLine r;
            return m_records.TryGetValue(line.m_value, out r) ? r : line;
        }

        void ReadSource(GedLine r, MasterSource src)
        {
            src.Author = r.Val("AUTH");
            src.Title = r.Val("TITL");
            GedLine note = r.Kid("NOTE");
            if (note != null)
                src.Comment = Target(note).m_value;
            string publ = r.Val("PUBL");
            Match m = Regex.Match(publ ?? "", @"^Name: (.*); Location: (.*); Date: (.*)$");
            if (m.Success)
            {
                src.PublisherName = m.Groups[1].Value;
                src.PublisherLocation = m.Groups[2].Value;
                src.PublishDate = m.Groups[3].Value;
            }
            else
                src.PublisherName = publ;
            GedLine repo = r.Kid("REPO");
            Repository rep;
            if (repo != null && m_repositories.TryGetValue(repo.m_value, out rep))
            {
                src.Repository = rep;
                src.CallNumber = repo.Val("CALN");
            }
        }

        void ReadPerson(GedLine r, Person p)
        {
            PersonName name = new PersonName { GivenName = "", FamilyName = "", NameSuffix = "" };
            string nameText = r.Val("NAME");
            if (nameText != null)
            {
                string[] parts = nameText.Split('/');
                name.GivenName = parts[0].Trim();
                if (parts.Length > 1)
                    name.FamilyName = parts[1].Trim();
                if (parts.Length > 2)
                    name.NameSuffix = parts[2].Trim();
            }
            p.Name = name;
            string sex = r.Val("SEX");
            p.Sex = sex == "M" ? Sex.male : sex == "F" ? Sex.female : Sex.unknown;

            foreach (GedLine line in r.m_kids)
            {
                Relationship fam;
                switch (line.m_tag)
                {
                    case "FAMC":
                        if (m_families.TryGetValue(line.m_value, out fam))
                            p.m_parents.Add(fam);
                        break;
                    case "FAMS":
                        if (m_families.TryGetValue(line.m_value, out fam))
                            p.m_families.Add(fam);
                        break;
                    case "NOTE":
                        p.Notes.m_items.Add(ReadNote(line));
                        break;
                    case "OBJE":
                        GedLine obj = Target(line);
                        Media media = new Media { Filename = obj.Val("FILE") };
                        p.Media.m_items.Add(media);
                        if (p.Photo == null && (line.Val("_PRIM") ?? obj.Val("_PRIM")) == "Y")
                            p.Photo = media;
                        break;
                    default:
                        Fact f = ReadFact(line);
                        if (f != null)
                            p.Facts.m_items.Add(f);
                        break;
                }
            }
        }

        void ReadFamily(GedLine r, Relationship rel)
        {
            foreach (GedLine line in r.m_kids)
            {
                Person p;
                m_persons.TryGetValue(line.m_value, out p);
                switch (line.m_tag)
                {
                    case "HUSB":
                        rel.Primary = p;
                        break;
                    case "WIFE":
                        rel.Secondary = p;
                        break;
                    case "CHIL":
                        if (p != null)
                            rel.m_children.Add(p);
                        break;
                    case "NOTE":
                        rel.Notes.m_items.Add(ReadNote(line));
                        break;
                    case "SOUR":
                        rel.Citations.m_items.Add(ReadCitation(line));
                        break;
                    default:
                        Fact f = ReadFact(line);
                        if (f != null)
                            rel.Facts.m_items.Add(f);
                        break;
                }
            }
            rel.Nature = r.Kid("MARR") != null ? RelationshipNature.Spouse : RelationshipNature.Partner;
        }

        Note ReadNote(GedLine line)
        {
            return new Note { ID = ++m_noteNo, Text = Target(line).m_value };
        }

        Citation ReadCitation(GedLine line)
        {
            MasterSource src;
            m_sources.TryGetValue(line.m_value, out src);
            GedLine data = line.Kid("DATA");
            return new Citation { ID = (SourceID)(++m_citationNo), Master = src, Location = line.Val("PAGE"),
                                  CitationText = data == null ? null : data.Val("TEXT") };
        }

        // An event or attribute line of an INDI or FAM; null for any other line.
        Fact ReadFact(GedLine line)
        {
            FactType type;
            if (!s_factTypes.TryGetValue(line.m_tag, out type))
            {
                if (!line.m_tag.StartsWith("_"))
                    return null;
                if (!m_userTypes.TryGetValue(line.m_tag, out type))
                    m_userTypes[line.m_tag] = type = new FactType(1001, line.m_tag);
            }
            Fact f = new Fact { ID = (FactID)(++m_factNo), Type = type, Text = line.m_value };
            foreach (GedLine k in line.m_kids)
            {
                switch (k.m_tag)
                {
                    case "DATE":
                        f.Date = ReadDate(k.m_value);
                        break;
                    case "PLAC":
                        Place place;
                        if (!m_places.TryGetValue(k.m_value, out place))
                            m_places[k.m_value] = place = new Place { ID = m_places.Count + 1, Name = k.m_value };
                        f.Place = place;
                        break;
                    case "NOTE":
                        f.Notes.m_items.Add(ReadNote(k));
                        break;
                    case "SOUR":
                        f.Citations.m_items.Add(ReadCitation(k));
                        break;
                }
            }
            return f;
        }

        // [ABT|BEF|AFT|CAL|EST] [[day] month] year; 0 for a part not given.
        static Date ReadDate(string text)
        {
            List<string> w = new List<string>(text.ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Date d = new Date { Modifier = DateModifier.none };
            if (w.Count > 0 && Enum.IsDefined(typeof(DateModifier), w[0]))
            {
                d.Modifier = (DateModifier)Enum.Parse(typeof(DateModifier), w[0]);
                w.RemoveAt(0);
            }
            int n;
            if (w.Count > 0 && int.TryParse(w[w.Count - 1], out n))
                d.Year = n;
            if (w.Count > 1)
                d.Month = Array.IndexOf(s_months, w[w.Count - 2]) + 1;
            if (w.Count > 2 && int.TryParse(w[w.Count - 3], out n))
                d.Day = n;
            return d;
        }
    }
}
