/*
 * Turns a command line of tokens such as "1:abc 2:15 3:10,20" into typed properties. The
 * constructor joins the arguments with spaces, keeps that string for IsThereParameter, and hands
 * it to parse, which pulls each numbered field out through getParameter. Numeric fields that are
 * missing or not numbers fall back to 0 instead of throwing. IsXmlRpcVersion reads the parsed Sid
 * and AgentId. IsThereParameter only searches the kept joined string, so calling parse again with
 * another line changes the properties but not what IsThereParameter sees.
 */
using System;

namespace Common
{
	/// <summary>
	/// Summary description for CommandLineParameters.
	/// </summary>
	public class CommandLineParameters
	{
		/// <summary>
		/// The line joined at construction; after construction only IsThereParameter reads it.
		/// </summary>
		private string parameters;

		public CommandLineParameters(string[] paramList)
		{
            parameters = String.Join(" ", paramList);
            parse(parameters);
        }

        /// <summary>
        /// Environment.GetCommandLineArgs includes the program path as its first element, so the
        /// path becomes part of the searched line too.
        /// </summary>
        public CommandLineParameters()
            : this(Environment.GetCommandLineArgs())
        {

        }

        /// <summary>
        /// True only when parse found a non-empty Sid and an AgentId other than 0; an AgentId that
        /// cannot be converted also counts as 0.
        /// </summary>
        public bool IsXmlRpcVersion()
        {
            return (!string.IsNullOrEmpty(this.Sid) && this.AgentId != 0);
        }

        /// <summary>
        /// SID
        /// </summary>
        public string Sid { get; private set; }

        /// <summary>
        /// ID agenta (supportAgent).
        /// </summary>
        public int AgentId { get; private set; }

        /// <summary>
        /// Rozsah vystupu testu...
        /// </summary>
        public int Left { get; private set; }

        /// <summary>
        /// Rozsah vystupu testu...
        /// </summary>
        public int Top { get; private set; }

        /// <summary>
        /// Rozsah vystupu testu...
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Rozsah vystupu testu...
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// login do systemu
        /// </summary>
        public string Login { get; private set; }

        /// <summary>
        /// heslo do systemu
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Flash modul
        /// </summary>
        public string FlashModuleType { get; private set; }

        /// <summary>
        /// Resizable a Statusbar a Menubar
        /// </summary>
        public bool Resizable { get; private set; }


        /// <summary>
		/// Vrati hodnotu parametru s danym identifikatorem.
		/// </summary>
		/// <param name="commandLine"></param>
		private string getParameter(string identifier, string commandLine)
		{
            commandLine = commandLine.Trim();
			// The value starts right after the first occurrence of the identifier anywhere in the
			// trimmed line and runs to the next space or to the line end. For "1:abc 2:15" and
			// "2:" this yields "15". An absent identifier yields an empty string.
			int found = commandLine.IndexOf(identifier);
			if(found > -1)
			{
				found += identifier.Length;
                int paramEnd = commandLine.IndexOf(" ", found); // najde index konce jmena parametru, tj. pozici mezery za jmenem
                if (paramEnd == -1)
                {
                    paramEnd = commandLine.Length;
                }

                return  commandLine.Substring(found, paramEnd - found);
            }
			return string.Empty;
        }

        public void parse(string commandLine)
        {
            
            this.Sid = this.getParameter("1:", commandLine);

            try
            {
                this.AgentId = Convert.ToInt32(getParameter("2:", commandLine));
            }
            catch (Exception)
            {
                this.AgentId = 0;
            }           

            // For "3:10,20" the split gives Left 10 and Top 20. Without "3:" the split yields one
            // empty string, so both conversions throw (a format error, then an index out of range)
            // and both values fall back to 0.
            string[] leftTopArr = getParameter("3:", commandLine).Split(',');
            try
            {
                this.Left = Convert.ToInt32(leftTopArr[0]);
            }
            catch (Exception)
            {
                this.Left = 0;
            }

            try
            {
                this.Top = Convert.ToInt32(leftTopArr[1]);
            }
            catch (Exception)
            {
                this.Top = 0;
            }

            try
            {
                this.Width = Convert.ToInt32(getParameter("4:", commandLine));
            }
            catch (Exception)
            {
                this.Width = 0;
            }

            try
            {
                this.Height = Convert.ToInt32(getParameter("5:", commandLine));
            }
            catch (Exception)
            {
                this.Height = 0;
            }

            this.Login = getParameter("6:", commandLine);
            this.Password = getParameter("7:", commandLine);
            this.FlashModuleType = getParameter("8:", commandLine);

            // Only "F", in either case, turns Resizable off; a missing "9:" gives an empty string
            // and leaves it true.
            string resizable = getParameter("9:", commandLine);
            if (resizable.ToUpper() == "F")
            {
                this.Resizable = false;
            }
            else
            {
                this.Resizable = true;
            }
        }

		private string parameterNameToIdentifier(string name)
		{
			// "left" and "top" both map to "3:". Unknown names map to an empty string, which
			// IsThereParameter reports as absent.
			switch (name.ToLower())
			{
                case "sid": return "1:";
                case "agentid": return "2:";
				case "left": return "3:";
                case "top": return "3:";
                case "width": return "4:";
                case "height": return "5:";
                case "login": return "6:";
                case "password": return "7:";
                case "flashmoduletype": return "8:";
                case "resizable": return "9:";
				default: return string.Empty;
			}
		}
		
		public bool IsThereParameter(string name)
		{
			string identifier = parameterNameToIdentifier(name);
			// Checks presence only, not the value: a "3:" in the line makes both "left" and "top"
			// report true, even if it carries no number.
			return identifier.Length > 0 && parameters.IndexOf(identifier)>-1;
		}
	}
}
