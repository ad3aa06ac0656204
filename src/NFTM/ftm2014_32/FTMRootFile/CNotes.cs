/*
 * Concatenates the text of every note in a note container into one output string, tracing each
 * step to m_deb when it is set. The result is false, with an empty string, only when the
 * container, its Notes, or the GetAll list is null; otherwise it is true, even when no note has
 * any text.
 */
using System.Collections.Generic;
using System.IO;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    public
    class CNotes
    {
        public StreamWriter m_deb;

        public CNotes()
        {
            m_deb = null;
        }
        public bool
        getNotes(ref INoteContainer notes, out string noteString)
        {
            noteString = "";
            if (notes == null || notes.Notes == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCNotes/getNotes notes or notes.Notes are null\n");
                    m_deb.Flush();
                }
                return false;
            }
            IList<INote> temp = notes.Notes.GetAll();
            if (temp == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCNotes/getNotes notes.Notes.GetAll is null\n");
                    m_deb.Flush();
                }
                return false;
            }
            foreach (INote note in temp)
            {
                if (note != null && note.Text != null)
                {
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCNotes/getNotes Note {0} {1}\n",
                                note.ID, note.Text);
                        m_deb.Flush();
                    }
                    // Notes are joined with no separator, so texts "a" and "b" give "ab"; null
                    // notes and null texts are skipped.
                    noteString += note.Text;
                }
            }
            return true;
        }
    }
}
