/*
 * Counters and positions used when laying out comments. InitCommentPos zeroes them, sets pre_comm
 * to -1, leaves max_row alone, and clears next_com only when asked.
 */
using System.Windows;

namespace Cometan2 {
	public class BulletStatus {
		public int max_row;
		public int text_row;
		public int init_row;
		public int ue_pos;
		public int sita_pos;
		public int naka_pos;
		public int bullet_pos;
		public int next_com;
		public int comment_count;
		public int init_count;
		public int init_tatepos;
		public int pre_comm;

		public BulletStatus() {
			InitCommentPos(true);
		}
		public void InitCommentPos(bool reset_next_com) {
			text_row = 0;
			init_row = 0;
			ue_pos = 0;
			sita_pos = 0;
			naka_pos = 0;
			bullet_pos = 0;
			if(reset_next_com) next_com = 0;
			comment_count = 0;
			init_count = 0;
			init_tatepos = 0;
			pre_comm = -1;
		}
	}
}
