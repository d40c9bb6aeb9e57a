/*
 * Builds and checks licence key strings whose first letter gives their type. EstablishKeyCodeC and
 * EstablishKeyCodeD turn the current time into a four-character date code, lay out the prefix,
 * units and date, pad the key with letters from a Random seeded by weighted character ordinals,
 * and end it with a digit from CalculateCheckDigit. ValidateKeyCode reads those fields back out of
 * KeyString, regenerates the key and compares the strings, while A keys pass when KeyQuotient is
 * zero. Because of this, changing the layout, weights or seed formula makes every existing C or D
 * key fail.
 */
using System;
using System.Timers;

namespace solsania.components
{
	/// <summary>
	/// Summary description for LicenceKey.
	/// </summary>
	public class LicenceKey
	{
		private const string KeyTypeA = "A";
		private const string KeyTypeB = "B";
		private const string KeyTypeC = "C";
		private const string KeyTypeD = "D";
		/// <summary>
		/// Thirty-character alphabet: padding letters are picked from it by index, and the date
		/// code uses it as base-30 digits.
		/// </summary>
		private const string ValidLetters = "23456789ABCDEFGHKLMNPRSTUVWXYZ";
		/// <summary>
		/// Per-position weights for the check-digit sum; position i uses the digit at index i,
		/// alternating 1 and 3.
		/// </summary>
		private const string Weights = "131313131313131313131313131313131";
		/// <summary>
		/// Key length once dashes are removed, check digit included.
		/// </summary>
		private const int NoOfDigits = 20;
		private const int NoOfDigitsIncPad = 23;

		private string _keyString = "";

		public LicenceKey()
		{
			_keyString = "";
		}

		public LicenceKey(string arg)
		{
			_keyString = arg;
		}

		public string KeyString
		{
			get{return _keyString;}
			set{_keyString = value;}
		}

		public bool IsTypeAKey
		{ 
			// The type tests look only at the first character and are case-sensitive, unlike the
			// digit checks, which upper-case the key.
			get { return KeyString.StartsWith(KeyTypeA);}
		}

		public bool IsTypeBKey
		{ 
			get { return KeyString.StartsWith(KeyTypeB);}
		}

		public bool IsTypeCKey
		{ 
			get { return KeyString.StartsWith(KeyTypeC);}
		}

		public bool IsTypeDKey
		{ 
			get { return KeyString.StartsWith(KeyTypeD);}
		}

		/// <summary>
		/// Removes dashes and upper-cases, then requires 20 characters with a numeric last one and
		/// compares that digit to CalculateCheckDigit. Every failure is thrown and caught here, so
		/// callers just see false.
		/// </summary>
		public bool CheckDigit()
		{
			bool retVal=true;
			string licenceKey = KeyString.Replace("-", "").ToUpper();
			try
			{
				// first check the key length
				if(licenceKey.Length!=NoOfDigits)
					throw new Exception("Incorrect number of digits");

				// save the check digit that we will be comparing to our calculated check digit
				char checkDigit = licenceKey[licenceKey.Length - 1];
				// if the check digit is non-numeric - the key mustn't be valid.
				if(!Char.IsDigit(checkDigit))
					throw new Exception("Check digit " + checkDigit + " is non numeric");
					
				int totalValue=0;
				for(int i = 0; i < licenceKey.Length - 1; i++)
				{
					char currentChar = licenceKey[i];
					if(Char.IsLetterOrDigit(currentChar))
					{
						int x = OrdinalOf(currentChar);
						int weight = Convert.ToInt32(Weights.Substring(i, 1));
						totalValue += weight * x;
					}
				}

				// this calculates what the check digit shuld be for this product key
				// we do this to ensure key was not altered before being entered
				int data = CalculateCheckDigit();
				if(data==-1)
					throw new Exception("Unable to calculate check digit");
 
				// GetNumericValue turns '7' into 7.0, which compares directly with the int result.
				if(data!=Char.GetNumericValue(checkDigit))
					throw new Exception("Check Digit does not match");
	
			}
			catch(Exception)
			{
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Adds OrdinalOf times the position weight over the first 19 dash-free characters,
		/// skipping non-alphanumerics, then takes the sum mod 10. The last character is never read,
		/// so a placeholder can stand in the check slot. Example: a leading "C" (ordinal 13, weight
		/// 1) and "A" (11, weight 3) add 13 + 33 = 46. A length other than 20 returns -1.
		/// </summary>
		public int CalculateCheckDigit()
		{
			int retVal=-1;
			string licenceKey = KeyString.Replace("-", "").ToUpper();
			try
			{
				// first check the key length
				if(licenceKey.Length!=NoOfDigits)
					throw new Exception("Incorrect number of digits");

				
				int totalValue=0;
				for(int i = 0; i < licenceKey.Length - 1; i++)
				{
					char currentChar = licenceKey[i];
					if(Char.IsLetterOrDigit(currentChar))
					{
						int x = OrdinalOf(currentChar);
						int weight = Convert.ToInt32(Weights.Substring(i, 1));
						totalValue += weight * x;
					}
				}

				int data = totalValue % 10;
				if(data==10)
					data = 0;
				retVal = data;
			}
			catch(Exception)
			{
				retVal = -1;
			}
			return retVal;
		}



		/// <summary>
		/// Prefix must be 3 characters and the key must start with its type letter plus the prefix.
		/// For C keys, units sit at positions 6-9 of the dashed key, and the date code is positions
		/// 10-14 with the dash removed. For D keys, the dash-free key holds units1 at 4-6, units2
		/// at 7-9 and the date at 10-13. The regenerated key is compared exactly with KeyString, so
		/// its case and dash placement must match the generated form.
		/// </summary>
		public bool ValidateKeyCode(string prefix, string featureCode)
		{

			if(KeyString.StartsWith("A"))
			{
				if(prefix.Length!=3)
					return false;
				if(!KeyString.StartsWith("A" + prefix))
					return false;
				if(LicenceKey.KeyQuotient(KeyString)==0)
					return true;
				else
					return false;
			}
			else if(KeyString.StartsWith("C"))
			{
				if(prefix.Length!=3)
					return false;
				if(!KeyString.StartsWith("C" + prefix))
					return false;
				// check featureCode
				KeyString.Substring(4,1);

				// now check date-has licence expire
				string dateCode = KeyString.Substring(10,5).Replace("-","");

				string units = KeyString.Substring(6, 4);


				string candidateKey = EstablishCandidateKeyCode_C(prefix, featureCode, dateCode, units);
				return candidateKey==KeyString;

			}
			else if(KeyString.StartsWith("D"))
			{
				if(prefix.Length!=3)
					return false;
				if(!KeyString.StartsWith("D" + prefix))
					return false;
				// check featureCode

				string keyS = KeyString.Replace("-","");

				keyS.Substring(4,1);
				string dateCode = keyS.Substring(10, 4);

				string units1 = keyS.Substring(4, 3);
				string units2 = keyS.Substring(7, 3);

				string candidateKey = EstablishCandidateKeyCode_D(prefix, featureCode, dateCode, units1, units2);
				return candidateKey==KeyString;

			}
			return false;
		}


		/************************   Type A items      ****************************/


		public static int KeyQuotient(string candidatekey)
		{
			// Each dash-free, upper-cased character's ordinal is multiplied by the weight digit at
			// the same index, and the total is taken mod 991; the weight string has 36 digits,
			// which limits the key length it can score.
			candidatekey = candidatekey.ToUpper().Replace("-", "");
			int index = 0;
			string weights = "135753711753375171531375713157313757";

			int total = 0;
			char c;
			foreach(char c2 in candidatekey)
			{
				c = c2;
				total+=(int)(LicenceKey.OrdinalOf(c) * Char.GetNumericValue(weights[index]));
				index++;

			}

			return total % 991;
		}

		/// <summary>
		/// Index in OrdinalList plus one, so '1' gives 1, '0' gives 10, 'A' gives 11 and 'Z' gives
		/// 36. Characters not in the list, including lower case, give 0 through the +1.
		/// </summary>
		public static int OrdinalOf(char c)
		{
			int k = LicenceKey.OrdinalList.IndexOf(c) + 1;
			if(k == -1)
				k = 0;
			return k;
		}

		/// <summary>
		/// Minutes since a fixed epoch, mod 500, are written as base-30 digits over ValidLetters,
		/// least significant first, and then ordered 4,2,3,1. Example: 437 gives parts 'L' (17),
		/// 'G' (14), then '2' and '2', so the date code is "2G2L". Units are zero-padded to four
		/// digits, so 25 becomes "0025".
		/// </summary>
		public static string EstablishKeyCodeC(string productPrefix, string featureCode, int UnitValue)
		{
			DateTime StartDate = DateTime.Now;
			DateTime epoch = new System.DateTime(2007,1,1,0,0,0);

			TimeSpan elapsedTime = StartDate - epoch;

			int datecode = (int)elapsedTime.TotalMinutes % 500;

			// generate the datecode a chracter at a time;
			char codePart_1 = ValidLetters[(datecode % 30)];
			datecode = datecode / 30;

			char codePart_2 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			char codePart_3 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			char codePart_4 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			string dateCode = codePart_4.ToString() +""+ codePart_2 +""+ codePart_3 +""+ codePart_1;


			string licence = EstablishCandidateKeyCode_C(productPrefix, featureCode, dateCode, UnitValue.ToString().PadLeft(4, '0'));
			return licence;
		}

		/// <summary>
		/// Needs a 3-character prefix, a feature code of at least 4 characters (only the first four
		/// count), a 4-character date code, and units of at least 4 characters. Example: prefix
		/// "ABC", units "0025" and date "2G2L" give "CABC1-00252-G2L" (15 characters). The loop
		/// then runs i = 15..20, adding six letters plus a dash at i = 17 (22 characters). The
		/// check digit makes 23 characters, which is 20 without dashes.
		/// </summary>
		public static string EstablishCandidateKeyCode_C(string productPrefix, string featureCode, string dateCode, string units)
		{

			if(productPrefix.Length!=3)
				throw new Exception("Prefix must be 3 characters");
			if(featureCode.Length<4)
				throw new Exception("featureCode must be 4 characters");

			if(dateCode.Length!=4)
				throw new Exception("date code must be 4 chars");

			productPrefix = productPrefix.ToUpper();
			featureCode = featureCode.ToUpper();
			int f_1 = OrdinalOf(featureCode[0]);
			int f_2 = OrdinalOf(featureCode[1]);
			int f_3 = OrdinalOf(featureCode[2]);
			int f_4 = OrdinalOf(featureCode[3]);

			int d_1 = OrdinalOf(dateCode[0]);
			int d_2 = OrdinalOf(dateCode[1]);
			int d_3 = OrdinalOf(dateCode[2]);
			int d_4 = OrdinalOf(dateCode[3]);

			int u_1 = OrdinalOf(units[0]);
			int u_2 = OrdinalOf(units[1]);
			int u_3 = OrdinalOf(units[2]);
			int u_4 = OrdinalOf(units[3]);

			long seed=0;
			
			seed+=f_1 * 7507;
			seed+=f_2 * 3967;
			seed+=f_3 * 16127;
			seed+=f_4 * 1559;
			seed+=d_1 * 7507;
			seed+=d_2 * 3967;
			seed+=d_3 * 16127;
			seed+=d_4 * 1559;
			seed+=u_1 * 7507;
			seed+=u_2 * 3967;
			seed+=u_3 * 16127;
			seed+=u_4 * 1559;
			
			
			

			// The seed depends only on the inputs, so the same fields always regenerate the same
			// padding, and ValidateKeyCode relies on that.
			Random rnd = new Random( (int)(seed & 0xFFFFFFFF));

			string candidatekey = "C" + productPrefix + "1-" + units.PadLeft(4, '0') + dateCode.Substring(0,1) + "-" + dateCode.Substring(1, 3);
			for(int i=candidatekey.Length;i<NoOfDigits+1;i++)
			{
				if(i==17)
					candidatekey+="-";
				int n = rnd.Next(0,ValidLetters.Length-1);
				candidatekey+=ValidLetters[n];
			}
			// The trailing "0" fills the check slot so the dash-free length is 20;
			// CalculateCheckDigit ignores that character.
			LicenceKey l = new LicenceKey(candidatekey + "0");
			if(l!=null)
			{
				int checkD = l.CalculateCheckDigit();
				candidatekey+=checkD.ToString();
			}
			return candidatekey;
		}

		/// <summary>
		/// Dash-free characters 4-6 as an int, which is units1 of a D key; returns 0 if the key is
		/// too short or the text is not a number.
		/// </summary>
		public int UnitValue1
		{
			get
			{
				try
				{
					string val = KeyString.Replace("-","");
					string unitValue1 = val.Substring(4,3);
					return Convert.ToInt32(unitValue1);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Dash-free characters 7-9 as an int, which is units2 of a D key; returns 0 on the same
		/// failures.
		/// </summary>
		public int UnitValue2
		{
			get
			{
				try
				{
					string val = KeyString.Replace("-","");
					string unitValue2 = val.Substring(7,3);
					return Convert.ToInt32(unitValue2);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Same date code as EstablishKeyCodeC, but with two unit values, each zero-padded to three
		/// digits.
		/// </summary>
		public static string EstablishKeyCodeD(string productPrefix, string featureCode, int UnitValue1, int UnitValue2)
		{
			DateTime StartDate = DateTime.Now;
			DateTime epoch = new System.DateTime(2007,1,1,0,0,0);

			TimeSpan elapsedTime = StartDate - epoch;

			int datecode = (int)elapsedTime.TotalMinutes % 500;

			// generate the datecode a chracter at a time;
			char codePart_1 = ValidLetters[(datecode % 30)];
			datecode = datecode / 30;

			char codePart_2 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			char codePart_3 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			char codePart_4 = ValidLetters[datecode % 30];
			datecode = datecode / 30;

			string dateCode = codePart_4.ToString() +""+ codePart_2 +""+ codePart_3 +""+ codePart_1;
			
			string licence = EstablishCandidateKeyCode_D(productPrefix, featureCode, dateCode, UnitValue1.ToString().PadLeft(3, '0'), UnitValue2.ToString().PadLeft(3, '0'));
			return licence;
		}

		/// <summary>
		/// Example: prefix "ABC", units1 "012", units2 "345" and date "2G2L" give
		/// "DABC0-12345-2G2L" (16 characters). The loop i = 16..20 adds five letters and a dash at
		/// i = 17, and then the check digit follows. The units2 weights are in a different order
		/// from units1, so swapping the two values changes the key.
		/// </summary>
		public static string EstablishCandidateKeyCode_D(string productPrefix, string featureCode, string dateCode, string units1, string units2)
		{

			if(productPrefix.Length!=3)
				throw new Exception("Prefix must be 3 characters");
			if(featureCode.Length<4)
				throw new Exception("featureCode must be 4 characters");

			if(dateCode.Length!=4)
				throw new Exception("date code must be 4 chars");

			productPrefix = productPrefix.ToUpper();
			featureCode = featureCode.ToUpper();
			int f_1 = OrdinalOf(featureCode[0]);
			int f_2 = OrdinalOf(featureCode[1]);
			int f_3 = OrdinalOf(featureCode[2]);
			int f_4 = OrdinalOf(featureCode[3]);

			int d_1 = OrdinalOf(dateCode[0]);
			int d_2 = OrdinalOf(dateCode[1]);
			int d_3 = OrdinalOf(dateCode[2]);
			int d_4 = OrdinalOf(dateCode[3]);

			int u1_1 = OrdinalOf(units1[0]);
			int u1_2 = OrdinalOf(units1[1]);
			int u1_3 = OrdinalOf(units1[2]);

			int u2_1 = OrdinalOf(units2[0]);
			int u2_2 = OrdinalOf(units2[1]);
			int u2_3 = OrdinalOf(units2[2]);

			long seed=0;
			
			seed+=f_1 * 7507;
			seed+=f_2 * 3967;
			seed+=f_3 * 16127;
			seed+=f_4 * 1559;
			seed+=d_1 * 7507;
			seed+=d_2 * 3967;
			seed+=d_3 * 16127;
			seed+=d_4 * 1559;
			seed+=u1_1 * 7507;
			seed+=u1_2 * 3967;
			seed+=u1_3 * 16127;
			seed+=u2_1 * 1559;
			seed+=u2_2 * 16127;
			seed+=u2_3 * 3967;
			
			
			

			Random rnd = new Random( (int)(seed & 0xFFFFFFFF));

			string candidatekey = "D" + productPrefix + units1[0] + "-" + units1[1] + units1[2] + units2[0] + units2[1] + units2[2] + "-" + dateCode;
			for(int i=candidatekey.Length;i<NoOfDigits+1;i++)
			{
				if(i==17)
					candidatekey+="-";
				int n = rnd.Next(0,ValidLetters.Length-1);
				candidatekey+=ValidLetters[n];
			}
			LicenceKey l = new LicenceKey(candidatekey + "0");
			if(l!=null)
			{
				int checkD = l.CalculateCheckDigit();
				candidatekey+=checkD.ToString();
			}
			return candidatekey;
		}



		// static util functions 
		private static string OrdinalList = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
 
		/// <summary>
		/// Overload for callers that need only the yes/no answer; the counts are discarded.
		/// </summary>
		public static bool CheckDTypeLicenseQualification(LoggedInDetails login)
		{
			int s1=0, s2=0, s3=0, s4=0;
			return LicenceKey.CheckDTypeLicenseQualification(login, ref s1, ref s2, ref s3, ref s4);
		}
		/// <summary>
		/// Delegates to UserDatabase. Any exception is logged as Critical and returned as false;
		/// the ref counts keep whatever was set before the failure.
		/// </summary>
		public static bool CheckDTypeLicenseQualification(LoggedInDetails login, ref int supportUsers, ref int endUsers, ref int MaxSupp, ref int MaxEndUsers)
		{
			bool retVal = false;
			try
			{
				UserDatabase ud = new UserDatabase();
				retVal = ud.CheckDTypeLicenseQualification(login, ref supportUsers, ref endUsers, ref MaxSupp, ref MaxEndUsers);

			}
			catch(Exception exp)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "", "Error retrieving license information for DType license " + exp.Message);
			}
			return retVal;
		}
	}
}
