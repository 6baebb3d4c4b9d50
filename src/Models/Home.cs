/*
 * Does the public-side data work through one data context per object: storing a new member,
 * matching a login, reading a post and its comments, and filtering posts by category, city, both
 * or writer. Writes are submitted at once. IsPicture is static and touches no data, judging an
 * upload only by its file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Mvc_HowTo.Models
{
    public class Home
    {
        DataClassesDataContext cxt = new DataClassesDataContext();

        public void Add(Member m)
        {
            cxt.Members.InsertOnSubmit(m);
            cxt.SubmitChanges();
        }
        public Member Login(string email, string password)
        {
            // Email and password must both equal the stored values; no match gives null, so a
            // caller must test for null before use.
            return cxt.Members.FirstOrDefault(x => x.M_Email == email && x.M_Password == password);
        }
        public Post postDetail(int id)
        {
            // First throws when no post has this id.
            return cxt.Posts.First(x => x.Post_ID == id);
        }
        public List<CommentClass> getComments(int postId)
        {
            // An inner join: a comment whose Mem_ID matches no member is left out of the list.
            return (from c in cxt.Comments
                    join m in cxt.Members on c.Mem_ID equals m.M_ID
                    where c.Post_ID == postId
                    select new CommentClass { Com_Text = c.Com_Text, M_Name = m.M_Name }).ToList();
        }
        public List<Post> SearchPost(int catId)
        {
            return cxt.Posts.Where(x => x.Cat_ID == catId).ToList();
        }
        public List<Post> SearchPostByCity(int cityId)
        {
            return cxt.Posts.Where(x => x.City_ID == cityId).ToList();
        }
        public List<Post> Search(int catId, int cityId)
        {
            // Both must match, so a post in the category but another city is not returned.
            return cxt.Posts.Where(x => x.Cat_ID == catId && x.City_ID == cityId).ToList();
        }
        public List<Post> getMyPosts(int memId)
        {
            return cxt.Posts.Where(x => x.Mem_ID == memId).ToList();
        }
        // A picture the site may save and serve: an image type, but not SVG, which can carry script.
        public static bool IsPicture(string fileName)
        {
            // GetMimeMapping looks only at the extension, never at the bytes: me.png gives
            // image/png, an unknown extension gives application/octet-stream.
            string type = MimeMapping.GetMimeMapping(fileName);
            // For example me.png passes, while me.txt (text/plain) and me.svg both fail.
            return type.StartsWith("image/", StringComparison.OrdinalIgnoreCase) && type != "image/svg+xml";
        }
    }
}
