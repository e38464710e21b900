/*
 * Builds download links by appending a Drive file ID to a string from Decrypt.Destlit, or by
 * filling the spreadsheet and sheet IDs into a template read from the PlayerPrefs key SheetLink.
 */
using UnityEngine;

namespace Online {
	public class GoogleDrive : MonoBehaviour {
		public static string GetDownloadLink(string ID) => Decrypt.Destlit("cru|l\u0013$)e~v_n(fcpNgc/opD$sb3zQ{isx\"Mdqo`pHo hh\"", "") + ID;
		public static string GetSheetDownloadLink(string ID, string sheetID = "0") => PlayerPrefs.GetString("SheetLink", Decrypt.Destlit("cru|l\u0013$)ec|Z%ancxEn(bcr\u0006xvsi~MxndikZ$b.WLyYC@HWzNCUSVmV)dtoFyr>jp[fgu1|Z} fe{\u0014PUIIZ}TOEQ", "")).Replace("[SPREADHSEET_ID]", ID).Replace("[SHEET_ID]", sheetID);
	}
}
