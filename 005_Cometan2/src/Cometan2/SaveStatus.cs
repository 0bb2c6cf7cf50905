/*
 * Holds every user setting as public fields with first-start defaults, grouped under the section
 * markers below. Copy walks those public fields by reflection, so a field added here is copied
 * with no further change. Protect and Unprotect turn plug-in passwords into bytes that only the
 * same Windows user can read back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace Cometan2 {
	/// <summary>
	/// The settings, written whole by FileEdit.WriteStatus with BinaryFormatter to "&lt;exe&gt;1.0.cfg".
	/// The values below are those of a first start.
	/// </summary>
	[Serializable]
	public class SaveStatus {
		//起動・ウィンドウ
		public bool IsManyBoot = false;
		public bool IsChkNew = false;
		public bool IsTitleBar = true;
		public bool IsTopMost = false;
		public bool IsPreSize = false;
		public bool IsAjustSize = false;
		public bool MovieTitleView = true;
		public bool IsOSK = false;
		public bool IsEditControl = false;
		public bool IsConvertNicoXml = false;
		public int def_w = 640;
		public int def_h = 480;
		public int def_x = 100;
		public int def_y = 100;
		public int movie_player = 0;
		public string deint = "";
		public bool deint_reset = false;

		//再生
		public double volume = 0.5;
		public bool IsMute = false;
		public int status_volume = 2;
		public double num_volume = 0.02;
		public bool IsPause = false;
		public bool StartPause = false;
		public bool IsAutoNext = true;
		public bool IsRandom = false;
		public bool IsRepeat = false;
		public bool IsStopEnd = false;
		public int int_step = 10;
		public bool resume = true;
		public bool resumeAspect = false;
		public bool resumeVolume = false;
		public int maxResume = 0;
		public int history_count = 10;
		public bool loadPlaylist = false;
		public bool IsClipBoard = false;

		//マウス・ボタン
		public int wheel = 0;
		public int ctrl_wheel = 1;
		public int alt_wheel = 2;
		public int ms_center_button = 0;
		public int ms_extend_button = 10;
		public int btn_step = 0;
		public int btn_speed = 3;
		public bool reverseWheel = false;
		public bool reverse_extend_button = false;
		public bool gesture_x = false;
		public bool gesture_y = false;
		public bool IsOverlay = true;
		public bool IsOwHw = true;
		public int ViewControl = 0;
		public int ViewChange = 0;

		//テロップ
		public bool IsBullet = true;
		public int telop_mode = 0;
		public int telop_mediaPos = 0;
		public int telop_size = 8;
		public int telop_speed = 4;
		public int telop_row = 0;
		public int telop_opacity = 100;
		public int telop_viewMax = 50;
		public int telop_Color = 0;
		public bool telop_Bold = true;
		public bool telop_opUe = false;
		public bool telop_opNaka = false;
		public bool telop_opShita = false;
		public double telop_ratio_big = 1.5;
		public double telop_ratio_small = 0.7;
		public bool IsBackGround = false;
		public string FontName = "Meiryo";
		public bool IsItalic = false;
		public bool IsFontBorder = true;

		//コメントパネル・コメントリスト
		public bool IsCommWindow = false;
		public bool IsCommWindowTop = false;
		public bool IsFirstCommWindow = false;
		public bool IsOpenComm = false;
		public bool IsAutoScroll = true;
		public bool viewSort = false;
		public bool vposRight = false;
		public bool dateRight = false;
		public bool comm_HideHeader = false;
		public int comm_size = 12;
		public int comm_ForeColor = 9;
		public int comm_LineColor = 0;
		public int comm_BackColor1 = 0;
		public int comm_BackColor2 = 0;
		public bool comm_Bold = false;
		public string commFontName = "Meiryo";
		public int splitter_width = 5;
		public double comm_panelWidth = 300;
		/// <summary>Display position of each column: 0 time, 1 comment, 2 command, 3 ID, 4 NG, 5 date, 6 no.</summary>
		public int[] comm_cols = new int[] { 0, 1, 2, 3, 4, 5, 6 };
		public bool[] comm_visible = new bool[] { true, true, true, true, true, true, true };
		/// <summary>0 or less keeps the column's own width.</summary>
		public double[] comm_width = new double[7];
		public bool dwTransMode = false;
		public double dw_width = 0;
		public double dw_height = 0;
		/// <summary>
		/// dw_pos, playPos, playSize, InfoPos and movieInfoSize have no initializer, so they start
		/// as zero points and zero sizes.
		/// </summary>
		public Point dw_pos;
		public bool comMiniMode = false;
		public bool comTransMode = false;
		public double comZoom = 1;
		public bool isReturn = false;
		public bool resetPostCommand = false;
		public double playListWith = 0;
		public Point playPos;
		public Size playSize;
		public Point InfoPos;
		public Size movieInfoSize;
		public bool thumbedOff = false;

		//コメントファイル・しおり
		public bool auto_fileLoad = true;
		public bool selectFile = false;
		public bool saveShift = true;
		public bool auto_Save = false;
		public int save_mode = 0;
		public string save_Folder = "";
		public bool addBookAuto = false;
		public bool addBookPost = false;
		public int bookNameMode = 0;
		public string bookName1 = "";
		public int bookName2 = 10;
		public bool IsClearID = false;
		public bool IsClearShift = false;

		//コメント取得
		public int down_Max = 1000;
		public int down_mode = 0;
		public bool IsAutoDL = false;
		public bool down_selectGroup = false;
		public bool alwaysIDSearch = false;
		public bool is20141205 = false;
		public bool isReplace = false;
		public int group_Mode = 0;

		//NG
		public int NGConvertRate = 0;
		public bool NG_disable = false;
		public int NG_share = 0;
		public int NG_shareComm = 0;
		public int NG_length = 100;
		public int NG_same = 10;
		public int NG_mini = 50;
		public bool NG_click = false;
		public int NG_nicoScore = 0;

		//プラグイン（パスワードは Protect したもの）
		public Dictionary<string, KeyValuePair<string, byte[]>> pluginsAccount = new Dictionary<string, KeyValuePair<string, byte[]>>();
		public Dictionary<string, bool> pluginCapcha = new Dictionary<string, bool>();
		public Dictionary<string, bool> pluginAdd = new Dictionary<string, bool>();
		public Dictionary<string, int> pluginLimit = new Dictionary<string, int>();

		/// <summary>
		/// Copies every setting from st; arrays and dictionaries are copied too, so later edits
		/// of one status leave the other as it is.
		/// </summary>
		public void Copy(SaveStatus st) {
			// GetFields with no flags returns the public fields. They are all instance fields
			// here, so each setting is visited; a private field would be skipped.
			foreach (FieldInfo f in typeof(SaveStatus).GetFields()) {
				object v = f.GetValue(st);
				// Clone gives a new array with the same elements. These arrays hold ints, bools
				// and doubles, so the copy is independent. A null array is not an Array instance,
				// so it falls through and stays null.
				if (v is Array) {
					v = ((Array)v).Clone();
				} else if (v != null && f.FieldType.IsGenericType) {
					v = Activator.CreateInstance(f.FieldType, v);
				}
				f.SetValue(this, v);
			}
		}

		/// <summary>App reads only this before the single-instance check.</summary>
		public void CopyIsManyBoot(SaveStatus st) {
			// Only this one setting is taken; every other field keeps its value.
			IsManyBoot = st.IsManyBoot;
		}

		/// <summary>Encrypts a plug-in password for the current Windows user.</summary>
		public static byte[] Protect(string password) {
			// The password is turned into UTF-8 bytes and protected with no extra entropy in
			// CurrentUser scope, so another Windows account cannot unprotect it. A null password
			// throws in GetBytes.
			return ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
		}

		public static string Unprotect(byte[] data) {
			// Reverses Protect. ProtectedData.Unprotect throws CryptographicException when the
			// bytes were protected under another user or are damaged.
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
		}
	}
}
