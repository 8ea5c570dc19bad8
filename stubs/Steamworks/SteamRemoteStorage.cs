/* Stand-in of Steamworks.NET: SteamRemoteStorage (Steam Cloud), keeping its files in the folder
 * steam-remote under UnityEngine.Application.persistentDataPath, so what one run writes the next
 * run reads. The quota is a fixed total less the bytes the folder holds. */
using System;
using System.IO;
using UnityEngine;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		private const int QuotaBytes = 100 * 1024 * 1024;

		private static string Folder {
			get { return Path.Combine(Application.persistentDataPath, "steam-remote"); }
		}

		private static string PathOf(string pchFile) {
			return Path.Combine(Folder, pchFile);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData) {
			if (pvData == null || cubData < 0 || cubData > pvData.Length) {
				return false;
			}
			Directory.CreateDirectory(Folder);
			byte[] data = new byte[cubData];
			Array.Copy(pvData, data, cubData);
			File.WriteAllBytes(PathOf(pchFile), data);
			return true;
		}

		public static bool FileExists(string pchFile) {
			return File.Exists(PathOf(pchFile));
		}

		public static int GetFileSize(string pchFile) {
			FileInfo file = new FileInfo(PathOf(pchFile));
			return file.Exists ? (int)file.Length : 0;
		}

		/// <summary>Copies at most cubDataToRead bytes of the file into pvData; returns the count read.</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) {
			if (!FileExists(pchFile) || pvData == null) {
				return 0;
			}
			byte[] data = File.ReadAllBytes(PathOf(pchFile));
			int count = Math.Max(0, Math.Min(data.Length, Math.Min(cubDataToRead, pvData.Length)));
			Array.Copy(data, pvData, count);
			return count;
		}

		public static bool GetQuota(out int pnTotalBytes, out int puAvailableBytes) {
			long used = 0;
			if (Directory.Exists(Folder)) {
				foreach (string file in Directory.GetFiles(Folder)) {
					used += new FileInfo(file).Length;
				}
			}
			pnTotalBytes = QuotaBytes;
			puAvailableBytes = (int)Math.Max(0, QuotaBytes - used);
			return true;
		}
	}
}
