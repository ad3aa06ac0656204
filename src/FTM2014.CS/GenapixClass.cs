/*
 * Bridges a character-buffer call interface to an NFTMfile.CFTMfile worker. genapix turns the
 * caller's null-padded char array into a string, passes it with a function code to the worker's
 * genapiX, and copies the text reply back into the same buffer. The worker is created on the first
 * call and reused for every later call, so one instance holds one worker's state. A StreamWriter
 * field, when non-null, receives a trace of inputs, outputs and exceptions, and the worker is
 * given it when it is created. loadFTMdlls writes the loaded assembly graph into that trace and
 * reads an executable path from the registry.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace FTM2014
{
    /// ***************************************************** ///

    [Guid("B6B45B1C-1FD3-468E-A74E-90C9B49C5CEC")]
    public class GenapixClass : IGenapix
    {
        /// <summary>
        /// Created on the first genapix call and reused afterwards; its trace writer is copied from
        /// m_deb only at that moment.
        /// </summary>
        NFTMfile.CFTMfile m_ftmFile;
        StreamWriter      m_deb;

        public GenapixClass()
        {
            // With a null trace writer every logging branch in this class is skipped.
            m_deb = null;
        }
        /// <summary>
        /// Returns the worker's code as an int, or r4after if the worker throws. On return, buf
        /// holds the reply, truncated to buflen characters and padded with '\0' up to buflen. For
        /// example, buflen 8 and reply "OK" leave 'O', 'K' and six '\0'. The loops index buf up to
        /// buflen, so buflen must not exceed buf.Length. A reply of buflen characters or more
        /// leaves no terminating '\0'.
        /// </summary>
        public int genapix(int func, ref char[] buf, int buflen)
        {
            string s, ret;
            int i, n;

            n = (int)NFTMfile.GenapiReturnCode.D4OK;  // default to no error:

            ret = "Unitialized";

            if (m_ftmFile == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("Initializing m_ftmFile ver. 2014\n");
                    m_deb.Flush();
                }
                m_ftmFile = new NFTMfile.CFTMfile();
                m_ftmFile.m_deb = m_deb;
                m_ftmFile.m_FTM_ver = NFTMfile.FTM_VER_ENUM.FTM2014_VER;
            }

            s = new string(buf);    // convert to C# string

            // Strips the trailing '\0' padding of the fixed-size caller buffer so the worker sees
            // only the request text; nulls before the last non-null character remain.
            s = s.TrimEnd(new char[] { '\0' });

            if (m_deb != null)
            {
                NFTMfile.GenapiFunctionCodes func_text;

                // Cast only for the trace: it prints the enum member name, or the bare number when
                // func matches no member.
                func_text = (NFTMfile.GenapiFunctionCodes)func;

                m_deb.Write("============\nInput: {0} {1}\n", func_text.ToString(), s);
                m_deb.Flush();
            }
            try
            {
                n = (int)m_ftmFile.genapiX(func, s, out ret);
            }
            catch (Exception e)
            {
                // Turns the exception into reply text, so the caller still receives readable text
                // in buf and only a code, instead of an exception crossing the interface.
                ret = "Type " + e.GetType().ToString() + ", \"" + e.Message + "\" (" + (e.InnerException != null ? e.InnerException.ToString() : "") + ")";

                if (m_deb != null)
                {
                    m_deb.Write("Exception caught here is {0}\n", ret);
                    m_deb.Flush();
                }
                n = (int)NFTMfile.GenapiReturnCode.r4after;
            }

            for (i = 0; (i < buflen) && (i < ret.Length); i++)
                buf[i] = ret[i];
            // Clears the rest of the buffer, so text from the request never lingers after a
            // shorter reply.
            for (; i < buflen; )
                buf[i++] = '\0';

            if (m_deb != null)
                m_deb.Write("Output: " + ret + "\n");

            return n;
        }

        /// <summary>
        /// UTF8Encoding(true) only affects GetPreamble; GetBytes emits no byte-order mark, so only
        /// the encoded text is written.
        /// </summary>
        static void AddText(FileStream fs, string value)
        {
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        /// <summary>
        /// Recursively logs asm, its loaded modules and the assemblies it references, indenting
        /// each level by depth tabs. Assemblies whose full name contains mscorlib, System or
        /// Microsoft are skipped. A branch stops when a module directory contains WINDOWS or depth
        /// passes 10, which limits how deep the walk goes. References that raise IOException on
        /// load are logged as failures; other exceptions from Assembly.Load propagate to the
        /// caller.
        /// </summary>
        public void dumpAssemblies(ref Assembly asm, ref StreamWriter m_deb, int depth)
        {
            string s_depth;

            s_depth = "";
            for (int j = 0; j < depth; j++)
                s_depth += "\t";

            if (asm.FullName.Contains("mscorlib") ||
                asm.FullName.Contains("System") ||
                asm.FullName.Contains("Microsoft"))
            {
                return;
            }

            if (m_deb != null)
            {
                m_deb.Write(s_depth + "Assembly {0}\n", asm.FullName);
                m_deb.Flush();
            }

            foreach (Module module in asm.GetLoadedModules(true))
            {
                string dirText;

                if (m_deb != null)
                    m_deb.Write(s_depth + "Module {0}\n", module.FullyQualifiedName);
                dirText = Path.GetDirectoryName(module.FullyQualifiedName);
                // Returning here also skips the reference walk for this assembly, not just the
                // remaining modules.
                if (dirText.ToUpper().Contains("WINDOWS") || (depth > 10))
                {
                    return;
                }
            }

            foreach (AssemblyName an in asm.GetReferencedAssemblies())
            {
                Assembly a;

                try
                {
                    a = Assembly.Load(an.FullName);
                }
                catch (IOException)
                {
                    a = null;
                }
                if (a != null)
                    dumpAssemblies(ref a, ref m_deb, depth + 1);
                else
                {
                    if (m_deb != null)
                    {
                        m_deb.Write(s_depth + "Ref Assembly {0} failed to Load\n", an.FullName);
                        m_deb.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the registry holds a non-empty shell open command for the executable,
        /// and false otherwise. The assembly dump always runs first but writes only when m_deb is
        /// set.
        /// </summary>
        public bool loadFTMdlls()
        {
            Assembly myAsm = Assembly.GetExecutingAssembly();

            if (myAsm != null)
            {
                dumpAssemblies(ref myAsm, ref m_deb, 0);

                string dllPath;
                string dirText, tempText;
                object regKeyValue;

                regKeyValue = Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\applications\ftm.exe\shell\Open\Command", null, "");
                if (m_deb != null)
                {
                    if (regKeyValue != null)
                        m_deb.Write("Object {0}\n", regKeyValue.ToString());
                    else
                        m_deb.Write("Object is null\n");
                    m_deb.Flush();
                }
                if (regKeyValue == null || regKeyValue.ToString().Equals(""))
                    return false;
                // A quoted command looks like "C:\dir\app.exe" "%1"; splitting on quotes leaves
                // the unquoted path at index 1. An unquoted value keeps its full text, including
                // any arguments.
                if (regKeyValue.ToString().StartsWith("\""))   // "C:\...\ftm.exe" "%1"
                    regKeyValue = regKeyValue.ToString().Split('"')[1];
                tempText = Path.GetPathRoot(regKeyValue.ToString());
                dirText = Path.GetDirectoryName(regKeyValue.ToString());
                // When dirText is rooted, Path.Combine returns it unchanged, so the root prefix
                // adds nothing in that case.
                dllPath = Path.Combine(tempText, dirText);
                return true;
            }
            return false;
        }
    }

    /// ***************************************************** ///
} // namespace FTM2014
