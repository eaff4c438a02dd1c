/*
 * Turns passwords into '~'-prefixed encoded strings and back, builds a hex license string from
 * packed numbers, and checks password characters. EncryptPassword and DecryptPassword wrap Encode
 * and Decode. Encode and Decode share the static mt object: each calls MT.Reset with the seed and
 * then makes a matching number of mt.Random() calls. Initialize sets the debug flag, loads the
 * resource strings once, calls mt.Init() and checks a fixed round trip. ValidPasswordCharacters
 * reads those resource strings, so Initialize must run first.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Text;
using IPDect.CommonLibrary;

namespace IPDect.EncryptionLibrary
{
	public sealed class EncryptionHandler
	{
		private EncryptionHandler()
		{
		}

        /// <summary>
        /// Packs the inputs into two 64-bit words and runs 64 mixing rounds over them, keyed by the
        /// same two words, then returns Y and Z as 32 lowercase hex digits. Fields are joined by
        /// addition, so a pari at or above 2^32 carries into the nbrOfG729 bits. For example, pari
        /// 5, nbrOfG729 2 and pbxType 1 give Lic1 0x0001000200000005.
        /// </summary>
        [CLSCompliant(false)]
		public static string CreateLicense(ulong pari, ulong nbrOfG729, ulong pbxType, ulong numLics, ulong nbrOfTwoChannel)
		{
			ulong[] k = new ulong[4];
            ulong Lic1 = pari + (nbrOfG729 << 32) + (pbxType << 48);
            ulong Lic2 = numLics + (nbrOfTwoChannel << 32);
            ulong Y = Lic1;
            ulong Z = Lic2;
            ulong sum = 0;
            ulong DELTA = 0x9e3779b9;
            int n = 64;
            k[0] = numLics + (nbrOfTwoChannel << 32);
            k[1] = pari + (nbrOfG729 << 32) + (pbxType << 48);
            // k[2] and k[3] are derived from the two words, so the whole key depends only on the
            // inputs.
            k[2] = k[1] ^ k[0];
            k[3] = k[1] & k[0];
            // In the default unchecked context, additions wrap modulo 2^64 and left shifts drop
            // high bits.
            while (n-- > 0)
            {
                sum += DELTA;
                Y += ((Z << 4) + k[0]) ^ (Z + sum) ^ ((Z >> 5) + k[1]);
                Z += ((Y << 4) + k[2]) ^ (Y + sum) ^ ((Y >> 5) + k[3]);
            }
            return CommonLibrary.General.Format("{0:x16}{1:x16}", Y, Z);
		}
        
		/// <summary>
		/// Uses TestPari, the same key as EncryptPassword(string), so these two overloads pair up.
		/// </summary>
		public static string DecryptPassword(string password)
		{
			return DecryptPassword(TestPari, password);
		}

		public static string DecryptPassword(int pswdKey, string password)
		{
			string pswd = string.Empty;
            
            if (debugMode)
                Diag.TraceProgramFlow(password);
            
            if (!string.IsNullOrEmpty(password))
			{
				// Only text starting with TestResult's first character, the '~' that
				// EncryptPassword prepends, is decoded. Other text counts as plain and is returned
				// as is. Null or empty input gives an empty string.
				if (password.StartsWith(TestResult.Substring(0,1), StringComparison.InvariantCultureIgnoreCase))
					pswd = Decode(pswdKey, password);
				else
					pswd = password;
			}
			
            return pswd;
		}

		public static string EncryptPassword(string password)
		{
            Diag.TraceProgramFlow();
			return EncryptPassword(TestPari, password);
		}

		public static string EncryptPassword(long key, string password)
		{
            if (debugMode)
                Diag.TraceProgramFlow(password);
            
            // Text already starting with '~' comes back unchanged, so a stored value is never
            // encoded twice.
            if (!string.IsNullOrEmpty(password))
				if (password.StartsWith("~", StringComparison.InvariantCultureIgnoreCase))
					return password;
				else
					return CommonLibrary.General.Format("{0}{1}{2}", "~", Encode(key, password), "");
			else
				return string.Empty;
		}

        public static void Initialize(bool debug)
        {
            Diag.TraceProgramFlow();

            try
            {
                debugMode = debug;

                // The resource manager doubles as a run-once flag, so later calls only update
                // debugMode. Any exception in this block is passed to Diag.Except.
                if (stringManager == null)
                {
                    stringManager = new ResourceManager(ResourceString, Assembly.GetExecutingAssembly());
                    mt.Init();
                    if (!EncryptPassword(TestPari, TestPswd).Equals(TestResult, StringComparison.InvariantCulture))
                        Diag.Except(stringManager.GetString("encryptFailed"));
                    if (!DecryptPassword(TestPari, TestResult).Equals(TestPswd, StringComparison.InvariantCulture))
                        Diag.Except(stringManager.GetString("decryptFailed"));
                }
            }
            catch (Exception e)
            {
                Diag.Except(e);
            }
        }

		public static bool ValidPasswordCharacters(IWin32Window sender, string password)
		{
			bool valid = true;
			int invalidCount = 0;
			StringBuilder msg = new StringBuilder();

            Diag.TraceProgramFlow(password);
            
            if (!string.IsNullOrEmpty(password))
			{
				// Each character code must lie in 33 to 125. Each distinct offending character is
				// added once, quoted and comma separated, and invalidCount picks singular or
				// plural wording.
				for (int iChr = 0; iChr < password.Length; iChr++)
					if (CommonLibrary.General.Asc(password.Substring(iChr, 1)) < FirstEncryptionChar || CommonLibrary.General.Asc(password.Substring(iChr, 1)) > LastEncryptionChar)
					{
						valid = false;
						if (msg.ToString().IndexOf(password.Substring(iChr, 1)) == -1)
						{
							if (msg.Length > 0)
								msg.Append(", ");
							msg.AppendFormat("\"{0}\"", password.Substring(iChr, 1));
							invalidCount++;
						}
					}
				
				// stringManager is read here, so Initialize must have run before an invalid
				// password is checked.
				if (!valid)
					MsgBox.Show(sender, CommonLibrary.General.Format("{0}{1} {2}:\n{3}", stringManager.GetString("followingChar"), (invalidCount == 1 ? " is" : "s are"), stringManager.GetString("notAllowed"), msg), CommonLibrary.General.AppWarning,
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			return valid;
		}

		/// <summary>
		/// Reverses Encode. After the '~' is dropped, the last character gives the header length as
		/// (code - 33) / 11, so 'B' (66) gives 3. Since the encoded length is header + password +
		/// 1, pswdLength ends as the plain length.
		/// </summary>
		static string Decode(long seed, string password)
		{
			char[] cpswd = new char[SizePswd + 1];
			int nIx = int.MinValue;
			int pswdLengthEncr = int.MinValue;
			int pswdLength = password.Length - 1;
			StringBuilder pswd = new StringBuilder();

			MT.Reset(seed);			
			cpswd = password.Substring(1).ToCharArray();			
			pswdLengthEncr = (cpswd[pswdLength - 1] - 33) / 11;			
			pswdLength = pswdLength - pswdLengthEncr - 1;			
			// These two loops make header + password + 1 mt.Random() calls, the count Encode makes
			// before its shifting loop, so the shifting loop starts at the same call position.
			for (nIx = 0; nIx <= pswdLength; nIx++)
				mt.Random();
			
			for (nIx = 0; nIx < pswdLengthEncr; nIx++)
				mt.Random();
        
			for (nIx = 0; nIx < pswdLengthEncr + pswdLength; nIx++)
			{
				// Spaces become ';' again before the shift is undone. Adding SizeC before
				// subtracting keeps the result within 33 to 124.
				if (cpswd[nIx] == ' ')
					cpswd[nIx] = ';';
				
				cpswd[nIx] = (char)(((cpswd[nIx] - 33 + SizeC - mt.Random() % SizeC) % SizeC) + 33);
			}
			
			cpswd[nIx] = (char)0;
		
			// Only characters after the header are kept, which drops the header and the length
			// marker.
			for (nIx = 0; nIx < pswdLength; nIx++)
				pswd.Append(cpswd [pswdLengthEncr + nIx]);
				
			return pswd.ToString();
		}
        
		/// <summary>
		/// Lays out header + password + length marker. The header is ivLength characters, with
		/// ivLength taken from mt.Random() modulo InvecSize. Every character is shifted by an
		/// mt.Random() value modulo SizeC within 33 to 124.
		/// </summary>
		static string Encode(long seed, string password)
		{
			char[] cpswd = new char[SizePswd];
			int nIx = int.MinValue;
			char[] invec = new char[InvecSize];
			int ivLength  = int.MinValue;
			int	pswdLength = Math.Min(password.Length, PasswordSize);
			StringBuilder pswd = new StringBuilder();

			MT.Reset(seed);			
			for (nIx = 0; nIx < pswdLength; nIx++) // avanza hasta la longitud de la password nformada
				mt.Random();
			
			ivLength = (int)(mt.Random() % InvecSize);
			
			for (nIx = 0; nIx < ivLength; nIx++) // coloca los bytes de la cabecera inicial
				invec[nIx] = (char)(mt.Random() % SizeC + 33);
			
			invec.CopyTo(cpswd, 0);

			password.ToCharArray().CopyTo(cpswd, ivLength); // copia la password en el espacio que falta
			cpswd[ivLength + pswdLength] = (char)0;
			cpswd[ivLength + pswdLength + 1] = (char)0;
			
			for (nIx = 0; nIx < ivLength + pswdLength; nIx++)
			{
				cpswd[nIx] = (char)(((cpswd[nIx] - 33 + mt.Random() % SizeC) % SizeC) + 33);
				// A ';' result is stored as a space, which lies outside 33 to 124, so Decode can
				// recognise and restore it.
				if (cpswd[nIx] == ';')
					cpswd[nIx] = ' ';
			}

			// Not shifted. For example, a 3-character header gives (char)66, 'B'.
			cpswd[nIx] = (char)(ivLength * 11 + 33);
				
			for (nIx = 0; nIx < ivLength + pswdLength + 1; nIx++)
				pswd.Append(cpswd[nIx]);
			
			return pswd.ToString();
		}

		const int FirstEncryptionChar = 33;
		const int InvecSize = 8;		
		const int LastEncryptionChar = 125;
		const int PasswordSize = 200;
		/// <summary>
		/// 92 places encoded characters in 33 to 124.
		/// </summary>
		const int SizeC = 92;
		const int SizePswd = 210;
		const int TestPari = 806492514;
		const string TestPswd = "AlexExample";
		const string TestResult = "~e|pOq(f0$Lzn*@0QX";
        const string ResourceString = "IPDect.Encryption.Properties.Resources";

        /// <summary>
        /// Shared by Encode and Decode, each of which calls MT.Reset with its seed before using it.
        /// </summary>
        static MT mt = new MT();
        private static bool debugMode;
        private static ResourceManager stringManager;
	}
}
