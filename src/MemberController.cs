/*
 * Serves the signed-in member's pages: listing, creating, editing, deleting, searching and rating
 * posts, commenting, and editing the profile and picture. Most actions first read the Member
 * stored in Session["User"]. They send callers without one to the login page and members with Role
 * 2 to the Admin area, before touching any data. Reads and writes go through the shared cxt data
 * context, and some work is handed to the Home and MemberClass helpers. Actions that change data
 * finish with a redirect to a listing or detail page, or with JSON for the like, dislike and
 * picture calls.
 */
using System;
using System.Data.Linq.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Mvc_HowTo.Models;
using System.Linq.Expressions;
using System.Web.Security;
using System.IO;

namespace Mvc_HowTo.Controllers
{
    public class MemberController : Controller
    {
        // GET: Member
        DataClassesDataContext cxt =  new DataClassesDataContext();
        public ActionResult Index()
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if(m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            ViewBag.id = m1.M_ID;
            ViewBag.memList = cxt.Members.ToList();
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            // The query is not run here but when the view enumerates it. Posts are ranked by net
            // score, so 5 likes and 2 dislikes (3) come before 10 likes and 8 dislikes (2).
            IQueryable<Post> p = from x in cxt.Posts select x;
            p = p.OrderByDescending(x => (x.Likes - x.DisLikes));
            return View(p);
        }
        [HttpPost]
        public ActionResult AddPost()
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // Form field names, including the spelling Tittle, must match the names of the inputs
            // the view posts.
            string title = Request["Tittle"];
            string des = Request["Description"];
            Post p = new Post();
            p.Post_Title = title;
            // Both counters start at zero, so a new post enters the Index ranking with a net score
            // of 0.
            p.DisLikes = 0;
            p.Likes = 0;
            p.Post_Description = des;
            // int.Parse throws if Category or City is missing or not numeric, and the post is then
            // never uploaded.
            p.Cat_ID = int.Parse(Request["Category"]);
            p.City_ID = int.Parse(Request["City"]);
            // The author comes from the session, not from the form.
            p.Mem_ID = m1.M_ID;
            MemberClass m = new MemberClass();
            m.UploadPost(p);
            ViewBag.id = m1.M_ID;
            
            // For member 7 this redirects to /Member/Index?id=7; Index itself takes the member
            // from the session.
            return Redirect("/Member/Index?id=" + p.Mem_ID);
        }
        public ActionResult MemPostDetail(int id, int mID)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // Post and comments come from Home. First throws when no member has the post's Mem_ID.
            // ViewBag.id comes from the mID query value, which addComment fills with the session
            // member's id.
            Home h = new Home();
            Post Post = h.postDetail(id);
            Member member = cxt.Members.First(x => x.M_ID == Post.Mem_ID);
            List<CommentClass> comment = h.getComments(id);
            ViewBag.member = member.M_Name;
            ViewBag.id = mID;
            ViewBag.comment = comment;
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View(Post);
        }
        public ActionResult LogOut()
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // Only the user entry is cleared; other session entries stay.
            Session["User"] = null;
            return Redirect("~/Home/Index");
        }
        public ActionResult myProfile()
        {
            Member m = (Member)Session["User"];
            if (m == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }

            Home h = new Home();
            ViewBag.memList = cxt.Members.ToList();
            IEnumerable<Post> post = h.getMyPosts(m.M_ID);
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.Posts = post;
            // The member is re-read from cxt rather than taken from the session copy, so the view
            // shows the stored values, including those just written by UpdateProfile.
            Member m1 = cxt.Members.First(x => x.M_ID.Equals(m.M_ID));
            return View(m1);
        }
        [HttpPost]
        public ActionResult UpdateProfile(Member dto)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            // The id is overwritten with the session member's id, so the posted form cannot choose
            // which profile MemberClass updates.
            dto.M_ID = m1.M_ID;
            MemberClass m = new MemberClass();
            m.UpdateProfile(dto);
            return RedirectToAction("myProfile");
        }
        public ActionResult UpdatePic()
        {
            // With no uploaded file nothing is checked or saved, and true is still returned.
            if (Request.Files.Count > 0)
            {
                string path = "~/Content/Images/";
                var file = Request.Files[0];
                Member m = (Member)Session["User"];
                if (m == null)
                {
                    return Redirect("~/Home/Log");
                }
                // The saved name is img, the member id, a dot and the last dot-separated part of
                // the uploaded name. Member 7 uploading my.photo.png gets img7.png, which replaces
                // any earlier file of that name.
                string fileSmallName = "img" + m.M_ID + ".";
                // Home.IsPicture judges the upload by its file name; an empty or rejected file is
                // skipped silently.
                if (file != null && file.ContentLength > 0 && Home.IsPicture(file.FileName))
                {
                    var fileName = Path.GetFileName(file.FileName);
                    string[] s = fileName.Split('.');
                    fileSmallName = fileSmallName + s[s.Length - 1];
                 string   FilePath = Path.Combine(Server.MapPath(path), fileSmallName);
                    file.SaveAs(FilePath);
                    // Session["Image"] is set to the stored name, for example img7.png.
                    Session["Image"] = fileSmallName;
                }
            }
            // The result is true whether or not a file was written.
            return Json(true,JsonRequestBehavior.AllowGet);
        }
        public ActionResult myPosts()
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }

            Home h = new Home();
            ViewBag.memList = cxt.Members.ToList();
            IEnumerable<Post> p = h.getMyPosts(m1.M_ID);
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.id = m1.M_ID;
            return View(p);
        }
        [HttpPost]
        public ActionResult addComment(Comment dto)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // The comment's author is forced to the session member, and that id also becomes mID
            // in the redirect back to the post.
            dto.Mem_ID = m1.M_ID;
            ViewBag.id = m1.M_ID;
            MemberClass m = new MemberClass();
            m.addComment(dto);
            return Redirect("/Member/MemPostDetail?id=" + dto.Post_ID + "&mID=" + dto.Mem_ID);
        }
        public ActionResult Search(int id)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            Home h = new Home();
            IEnumerable<Post> p = h.SearchPost(id);
            ViewBag.id = m1.M_ID;
            // A null result sends the member back to Index; any non-null result, even an empty
            // one, renders the Search view.
            if (p != null)
            {
                ViewBag.post = p;
                ViewBag.City = cxt.Cities.ToList();
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                return View();
            }

            return RedirectToAction("Index");
        }
        public ActionResult DeletePost(int id)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // First throws when the id matches no post. The delete runs only when the post belongs
            // to the session member; otherwise nothing changes and the redirect still happens.
            Post p = cxt.Posts.First(x => x.Post_ID == id);
            if (p.Mem_ID == m1.M_ID)
            {
                cxt.Posts.DeleteOnSubmit(p);
                cxt.SubmitChanges();
            }
            return Redirect("/Member/myPosts");
        }
        public ActionResult Like(string memID, string postID)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // postID must parse as an integer and match a post, or First throws. The count is
            // raised on the tracked entity and submitted, and the parsed id is returned as JSON.
            int P_ID = int.Parse(postID);
            Post p = cxt.Posts.First(x => x.Post_ID == P_ID);
            p.Likes = p.Likes + 1;
            cxt.SubmitChanges();
            return Json(P_ID);
        }
        public ActionResult DisLike(string memID, string postID)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            int P_ID = int.Parse(postID);
            Post p = cxt.Posts.First(x => x.Post_ID == P_ID);
            // Same flow as Like, raising the dislike count instead, which lowers the post's net
            // score in Index.
            p.DisLikes = p.DisLikes + 1;
            cxt.SubmitChanges();
            return Json(P_ID);
        }
        public ActionResult SearchCity(int id)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            Home h = new Home();
            // Results reuse the Search view, so the same ViewBag entries that Search fills are
            // filled here.
            IEnumerable<Post> p = h.SearchPostByCity(id);
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.id = m1.M_ID;
            if (p != null)
            {
                ViewBag.post = p;
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                return View("Search");
            }

            return RedirectToAction("Index");
        }
        public ActionResult Update(int id)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // The edit form is filled here; ownership is checked only when the change is saved in
            // UpdateFunction.
            Post p = cxt.Posts.First(x => x.Post_ID == id);
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View(p);
        }
        public ActionResult UpdateFunction(Post dto)
        {
            Member m1 = (Member)Session["User"];
            if (m1 == null)
            {
                return Redirect("~/Home/Log");
            }
            if (m1.Role == 2)
            {
                return Redirect("~/Admin/Index");
            }
            // Only title and description are copied from the posted dto; category, city, counts
            // and author keep their stored values. A post owned by someone else is left unchanged,
            // and the same redirect follows.
            Post p = cxt.Posts.First(x => x.Post_ID == dto.Post_ID);
            if (p.Mem_ID == m1.M_ID)
            {
                p.Post_Title = dto.Post_Title;
                p.Post_Description = dto.Post_Description;
                cxt.SubmitChanges();
            }

            return RedirectToAction("myPosts");
        }
        public ActionResult SearchPost()
        {
            // Both filters must parse as integers. A null list from h.Search falls back to Index;
            // otherwise the results reuse the Search view.
            int category = int.Parse(Request["Category"]);
            int city = int.Parse(Request["City"]);
            Home h = new Home();
            List<Post> p = h.Search(category, city);
            if (p != null)
            {
                ViewBag.post = p;
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                return View("Search");
            }

            return RedirectToAction("Index");

        }

    }
}
