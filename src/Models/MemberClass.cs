/*
 * Saves a member's new posts and comments, and copies a new name, email and password onto a stored
 * member, each change submitted at once.
 */
using System.Linq;

namespace Mvc_HowTo.Models
{
    public class MemberClass
    {
        DataClassesDataContext cxt = new DataClassesDataContext();

        public void UploadPost(Post p)
        {
            cxt.Posts.InsertOnSubmit(p);
            cxt.SubmitChanges();
        }
        public void addComment(Comment c)
        {
            cxt.Comments.InsertOnSubmit(c);
            cxt.SubmitChanges();
        }
        public void UpdateProfile(Member dto)
        {
            // The member is found by the id inside the passed object, and First throws if none has
            // it; Role and Rank keep their stored values.
            Member m = cxt.Members.First(x => x.M_ID == dto.M_ID);
            m.M_Name = dto.M_Name;
            m.M_Email = dto.M_Email;
            m.M_Password = dto.M_Password;
            cxt.SubmitChanges();
        }
    }
}
