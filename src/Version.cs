/*
 * Holds a version of up to four parts, where a num1 of -1 marks an absent first part and num3 is a
 * float that may carry a fraction. The factories parse dotted strings or split a packed number
 * digit by digit. The formatting members turn the parts back into display text or a packed
 * integer. Equals and GetHashCode treat an absent first part as 0, while the ordering operators
 * and IsSameVersion compare num1 raw, and + and - work part by part.
 */
using System;

public class Version {
	public int num1;
	public int num2;
	public float num3;
	public int num4;

	/// <summary>
	/// The fraction of num3 is drawn smaller: num3 = 3.5 prints "3&lt;size=25&gt;.5&lt;/size&gt;".
	/// A whole num3 prints just "3" because "0".Substring(1) is empty.
	/// </summary>
	public string formattedNumber(float decimalSize = 25, bool isPublic = true)
		=> (num1 != -1 ? (num1).ToString()+"." : "")
			+ (num2)+"."+((int)num3)+"<size="+decimalSize+">"+((num3 - (int)num3).ToString().Substring(1))+"</size>"
			+ (!isPublic ? " [ build "+num4+" ]" : "");
	/// <summary>
	/// For (-1, 1, 2, 5) with isPublic false this gives "1.2 [ build 5 ]", and a zero build is
	/// never shown.
	/// </summary>
	public string niceNumber(bool isPublic = true)
		=> (num1 != -1 ? (num1).ToString()+"." : "")
			+ (num2).ToString()+"."+ (num3).ToString()
			+ (!isPublic && num4 != 0 ? " [ build "+num4+" ]" : "");
	public string fullNumber => (num1 != -1 ? (num1).ToString()+"." : "")
		+ (num2).ToString()+"."+ (num3).ToString()+"."+ (num4).ToString();
	public string shortNumber => number.ToString();
	public int number => int.Parse(fullNumber.Replace(".", ""));

	public Version(int _num1, int _num2, float _num3, int _num4 = 0) {
		num1 = _num1;
		num2 = _num2;
		num3 = _num3;
		num4 = _num4;
	}

	/// <summary>
	/// Splits by decimal digits: 57 gives -1, 5, 7; 123 gives 1, 2, 3; and 1234 gives 1, 2, 3, 4.
	/// num4 stays 0 below four digits, and an out-of-range input only logs, leaving every part at
	/// 0.
	/// </summary>
	public Version(int num) {
		if(num >= -99 && num <= 99) {
			num1 = -1;
			num2 = num / 10;
			num3 = num % 10;
		} else if(num >= -999 && num <= 999) {
			num1 = num / 100;
			num2 = (num % 100) / 10;
			num3 = num % 10;
		} else if(num >= -9999 && num <= 9999) {
			num1 = num / 1000;
			num2 = (num - 1000 * num1) / 100;
			num3 = (num - 1000 * num1 - 100 * num2) / 10;
			num4 = (int)(num - 1000 * num1 - 100 * num2 - 10 * num3);
		} else {
			UnityEngine.Debug.Log("Creating version information: Input is out of boundaries: "+num+" - [-9999,9999]");
		}
	}

	public static Version CreateFromFullNumber(string fullNo) {
		var splitted = fullNo.Split(new[] {'.'});

		if(splitted.Length == 2) {
			// First number is missing
			return CreateFromNumbers(-1, int.Parse(splitted[0]), int.Parse(splitted[1]), 0);
		}

		if(splitted.Length == 3) {
			// No build number
			return CreateFromNumbers(int.Parse(splitted[0]), int.Parse(splitted[1]), int.Parse(splitted[2]), 0);
		}

		if(splitted.Length == 4) {
			// Full number
			return CreateFromNumbers(int.Parse(splitted[0]), int.Parse(splitted[1]), int.Parse(splitted[2]), int.Parse(splitted[3]));
		}
		
		if(!string.IsNullOrEmpty(fullNo)) UnityEngine.Debug.Log("Unknown format for version information creation: "+string.Join(",",splitted));
		return CreateFromNumbers(0, 0, 0, 0);
	}

	public static Version CreateFromShortNumber(string shortNo) {
		if(string.IsNullOrEmpty(shortNo)) return CreateFromNumbers(0, 0, 0, 0);
		return CreateFromNumber(float.Parse(shortNo));
	}
	/// <summary>
	/// Works like the int constructor but keeps fractions, so 12.5 gives -1, 1, 2.5. With four
	/// digits num3 is cut to an integer and the remainder goes to num4, so 1234 gives 1, 2, 3, 4.
	/// </summary>
	public static Version CreateFromNumber(float no) {
		int finalNo1 = 0;
		int finalNo2 = 0;
		float finalNo3 = 0;
		int finalNo4 = 0;


		if(no >= -99 && no <= 99) {
			finalNo1 = -1;
			finalNo2 = (int)(no / 10);
			finalNo3 = no - 10 * finalNo2;
		} else if(no >= -999 && no <= 999) {
			finalNo1 = (int)(no / 100);
			finalNo2 = (int)((no - 100 * finalNo1) / 10);
			finalNo3 = no - 100 * finalNo1 - 10 * finalNo2;
		} else if(no >= -9999 && no <= 9999) {
			finalNo1 = (int)(no / 1000);
			finalNo2 = (int)((no - 1000 * finalNo1) / 100);
			finalNo3 = (int)((no - 1000 * finalNo1 - 100 * finalNo2) / 10);
			finalNo4 = (int)(no - 1000 * finalNo1 - 100 * finalNo2 - 10 * finalNo3);
		} else {
			UnityEngine.Debug.Log("Creating version information: Input is out of boundaries: "+no+" - [-9999,9999]");
		}

		return CreateFromNumbers(finalNo1, finalNo2, finalNo3, finalNo4);
	}
	public static Version CreateFromNumbers(int no1, int no2, float no3, int no4 = 0) {
		return new Version(no1, no2, no3, no4);
	}

	/// <summary>
	/// Hashes num1 through Math.Max(num1, 0), so versions that Equals treats as equal, such as an
	/// absent and a 0 first part, hash alike.
	/// </summary>
	public override int GetHashCode() {
        unchecked // Overflow is fine, just wrap
        {
            int hash = 17;
            hash = hash * 23 + Math.Max(num1, 0).GetHashCode();
            hash = hash * 23 + num2.GetHashCode();
            hash = hash * 23 + num3.GetHashCode();
            hash = hash * 23 + num4.GetHashCode();
            return hash;
        }
    }

	public override bool Equals(object other) {
		// part by part (a missing first part counts as 0), so 1.12.3 and 11.2.3 differ
		return other is Version v ? (Math.Max(num1, 0) == Math.Max(v.num1, 0) && num2 == v.num2 && num3 == v.num3 && num4 == v.num4) : false;
	}

	/// <summary>
	/// Compares num1 raw and ignores the build, so (-1, 1, 2) and (0, 1, 2) differ here.
	/// </summary>
	public bool IsSameVersion(Version other) {
		return this.num1 == other.num1 && this.num2 == other.num2 && this.num3 == other.num3;
	}

	public bool IsSameVersionDifferentBuild(Version other) {
		return this.IsSameVersion(other) && this.num4 != other.num4;
	}
	
	/// <summary>
	/// A null left side equals only null, while a null right side reaches Equals, whose type check
	/// returns false.
	/// </summary>
	public static bool operator ==(Version a, Version b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
	public static bool operator !=(Version a, Version b) => !(a == b);
	/// <summary>
	/// Compares parts left to right with num1 raw, so an absent first part of -1 sorts below 0.
	/// </summary>
	public static bool operator <(Version a, Version b) {
		var res = false;
		if(a.num1 < b.num1) res = true;
		else if(a.num1 == b.num1 && a.num2 < b.num2) res = true;
		else if(a.num1 == b.num1 && a.num2 == b.num2 && a.num3 < b.num3) res = true;
		else if(a.num1 == b.num1 && a.num2 == b.num2 && a.num3 == b.num3 && a.num4 < b.num4) res = true;
		return res;
	}
	public static bool operator <=(Version a, Version b) => a < b || a == b;
	public static bool operator >(Version a, Version b) {
		var res = false;
		if(a.num1 > b.num1) res = true;
		else if(a.num1 == b.num1 && a.num2 > b.num2) res = true;
		else if(a.num1 == b.num1 && a.num2 == b.num2 && a.num3 > b.num3) res = true;
		else if(a.num1 == b.num1 && a.num2 == b.num2 && a.num3 == b.num3 && a.num4 > b.num4) res = true;
		return res;
	}
	public static bool operator >=(Version a, Version b) => a > b || a == b;
	public static Version operator +(Version a, Version b) => new Version(a.num1 + b.num1, a.num2 + b.num2, a.num3 + b.num3, a.num4 + b.num4);
	public static Version operator -(Version a, Version b) => new Version(a.num1 - b.num1, a.num2 - b.num2, a.num3 - b.num3, a.num4 - b.num4);

	public override string ToString() => "Version: "+fullNumber;
}
