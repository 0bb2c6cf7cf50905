/*
 * Row model for the group picker: a selection flag, the group id, its response number, an official
 * flag and a source label.
 */
namespace Cometan2
{
    public class CommentGroup
    {
        public bool use { get; set; }
        public string id { get; set; }
        public string res { get; set; }
        public string official { get; set; }

        private string _source = "";
        /// <summary>
        /// The setter turns the codes "0" to "3" into fixed display labels and any other value,
        /// null included, into a catch-all label. The getter returns only that label, so the
        /// original code cannot be read back.
        /// </summary>
        public string source
        {
            get
            {
                return _source;
            }
            set
            {
                switch(value)
                {
                    case "0":
                        _source = "ひまわり動画";
                        break;
                    case "1":
                        _source = "SayMove!";
                        break;
                    case "2":
                        _source = "ニコニコ動画";
                        break;
                    case "3":
                        _source = "ぱらすて";
                        break;
                    default:
                        _source = "その他";
                        break;
                }
            }
        }
    }
}
