using System;
using System.IO;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// The text being read by the SgmlReader, one character at a time, with the line and position reached
    /// </summary>
    public class Entity
    {
        public const char EOF = char.MaxValue;

        private TextReader stm;

        public Entity(string name, TextReader stm)
        {
            this.Name = name;
            this.stm = stm;
            this.Line = 1;
        }

        public string Name
        {
            get;
            private set;
        }

        public int Line
        {
            get;
            private set;
        }

        public int LinePosition
        {
            get;
            private set;
        }

        /// <summary>
        /// The character last read, or EOF at the end of the text
        /// </summary>
        public char Lastchar
        {
            get;
            private set;
        }

        public char ReadChar()
        {
            int ch = stm.Read();
            if (ch < 0)
            {
                Lastchar = EOF;
            }
            else if (ch == '\n')
            {
                Line++;
                LinePosition = 0;
                Lastchar = '\n';
            }
            else
            {
                LinePosition++;
                Lastchar = (char)ch;
            }
            return Lastchar;
        }

        /// <summary>
        /// Tells where the reading stands, for error messages
        /// </summary>
        public string Context()
        {
            return Name + " entity, line " + Line + ", position " + LinePosition;
        }
    }
}
