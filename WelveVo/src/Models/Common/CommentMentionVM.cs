/*
 * Mention entry for comments in which Text is an alias for name: setting either one changes both,
 * and ToString returns name, which is null if unset.
 */
namespace WelveVo.Models.Common
{
    public class CommentMentionVM
    {
        public int id { get; set; }
        public string name { get; set; }

        public string username { get; set; }

        public override string ToString()
        {
            return Text;
        }
        public string Text
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }
}
