/*
 * MVC controller for the administration pages: it lists, edits and deletes members, posts,
 * comments, categories and cities. Nearly every action first reads the Member saved in
 * Session["User"], sends visitors without one to ~/Home/Log and sends members whose Role is 1 on
 * to ~/Member/Index; SearchPost skips this check and UpdateProfile only checks that someone is
 * logged in. Data goes through the shared LINQ to SQL context cxt, AdminRepository, and Home or
 * MemberClass objects created inside each action. Changes made to entities loaded from cxt are
 * written only when SubmitChanges runs. Actions that change data finish by redirecting to a
 * listing action, which reloads its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Mvc_HowTo.Models;

namespace Mvc_HowTo.Controllers
{
    public class AdminController : Controller
    {
        /// <summary>
        /// Both fields belong to the controller instance. Entities loaded through cxt stay tracked
        /// by it, so editing their properties and then calling cxt.SubmitChanges writes those edits
        /// to the database.
        /// </summary>
        AdminRepository repo = new AdminRepository();
        DataClassesDataContext cxt = new DataClassesDataContext();

        public ActionResult ViewUsers()
        {
            // The session entry is cast straight to Member, so a missing entry becomes null and is
            // caught by the next check.
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");



            // ViewBag.lst carries the member list to the view, beside the category and city lists
            // used in the other admin views.
            List<Member> lst = repo.ViewUsers();
            ViewBag.lst = lst;
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View();
        }

        public ActionResult Index()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            // This action tests the role with == while the others call Equals(1). Both give the
            // same answer when Role is an int.
            if (m.Role == 1)
                return Redirect("~/Member/Index");

            ViewBag.id = m.M_ID;
            ViewBag.memList = cxt.Members.ToList();
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();

            // Posts are sorted by net score. A post with 10 likes and 3 dislikes (7) comes before
            // one with 5 likes and 0 dislikes (5). The query is deferred and runs against cxt only
            // when the view enumerates the model.
            var posts = cxt.Posts.OrderByDescending(x => x.Likes - x.DisLikes);

            return View(posts);
        }

        public ActionResult RemoveUser(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");

            // The redirect makes ViewUsers load the member list again, so the removed user no
            // longer appears.
            repo.RemoveUser(id);

            return RedirectToAction("ViewUsers");

        }
        public ActionResult ViewAllPosts()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");


            ViewBag.memList = cxt.Members.ToList();
            ViewBag.Posts = cxt.Posts.ToList();
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View();
        }
        public ActionResult LogOut()
        {
            Member m = (Member)Session["User"];
            if(m==null)
            return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");

            // Clearing the session entry is what logs the admin out. Every later action then fails
            // the null check and redirects to the login page.
            Session["User"] = null;
            return Redirect("~/Home/Index");
        }

        public ActionResult Delete(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");

            // First throws InvalidOperationException when no post has this id. DeleteOnSubmit only
            // marks the row; the row is removed when SubmitChanges runs.
            Post p = cxt.Posts.First(x => x.Post_ID == id);
            cxt.Posts.DeleteOnSubmit(p);
            cxt.SubmitChanges();
            return RedirectToAction("ViewAllPosts");
        }

        public ActionResult SearchCity(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // This local repo hides the AdminRepository field for the rest of the method.
            Home repo = new Home();
            IEnumerable<Post> result = repo.SearchPostByCity(id);

            ViewBag.City = cxt.Cities.ToList();
            // Only a null result goes back to Index. An empty sequence is not null, so it still
            // renders the Search view with no posts.
            if (result != null)
            {
                ViewBag.post = result;
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                // The view name is given explicitly because the action name SearchCity does not
                // match the Search view.
                return View("Search");
            }
            return RedirectToAction("Index");
        }
        public ActionResult Search(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            Home repo = new Home();
            // SearchPost on Home is called with the route id; the result feeds the Search view on
            // the same terms as SearchCity.
            IEnumerable<Post> result = repo.SearchPost(id);
            ViewBag.id = m.M_ID;
            if (result != null)
            {
                ViewBag.post = result;
                ViewBag.City = cxt.Cities.ToList();
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                return View();
            }
            return RedirectToAction("Index");
        }
        //Comment Section
        public ActionResult AdminPostDetail(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            Home repo = new Home();
            
            Post Post = repo.postDetail(id);
            // The author is looked up by the post's Mem_ID so the view can show their name in
            // ViewBag.member. First throws if no member has that id.
            Member member = cxt.Members.First(x => x.M_ID == Post.Mem_ID);
            ViewBag.member = member.M_Name;
            ViewBag.id = m.M_ID;
            List<CommentClass> com = repo.getComments(id);
            ViewBag.comment = com;
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View(Post);
        }
        public ActionResult addComment(Comment dto)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");

            // The commenter id is taken from the session, so any Mem_ID sent with the form is
            // overwritten.
            dto.Mem_ID = m.M_ID;
            ViewBag.id = m.M_ID;
           
            MemberClass repo = new MemberClass();
            repo.addComment(dto);
            
            // This sends the browser back to the same post's detail page, which reloads the
            // comments so the new one appears.
            return Redirect("/Admin/AdminPostDetail?id=" + dto.Post_ID);
        }

        public ActionResult Like(string memID, string postID)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // int.Parse throws FormatException for non-numeric text and ArgumentNullException when
            // postID is missing.
            int id = int.Parse(postID);
            Post p = cxt.Posts.First(x => x.Post_ID == id);
            // Each call adds one to the stored count. Likes and DisLikes together set the ordering
            // in Index.
            p.Likes = p.Likes + 1;
            cxt.SubmitChanges();

            // Without JsonRequestBehavior.AllowGet, MVC refuses to send this JSON in answer to a
            // GET request, so the caller has to POST. DisLike allows GET.
            return Json(id);
        }
        public ActionResult DisLike(string memID, string postID)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            int id = int.Parse(postID);
            Post p = cxt.Posts.First(x => x.Post_ID == id);
            p.DisLikes = p.DisLikes + 1;
            cxt.SubmitChanges();

            return Json(id, JsonRequestBehavior.AllowGet);

        }
        public ActionResult ChangeRole(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            repo.ChangeRole(id);
            // A bare name is a relative URL that the browser resolves against the request path.
            // From /Admin/ChangeRole?id=5 it reaches /Admin/ViewUsers.
            return Redirect("ViewUsers");
        }

        //Category & City Section

        public ActionResult AddCategory(Category obj)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            repo.AddCategory(obj);
            // This uses the same relative redirect as ChangeRole, resolving to
            // /Admin/ViewAllCategories when the request path is /Admin/AddCategory.
            return Redirect("ViewAllCategories");
        }

        public ActionResult AddCity(City obj)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            repo.AddCity(obj);
            return Redirect("ViewAllCities");
        }
        public ActionResult ViewAllCategories()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            List<Category> lst = repo.ViewAllCategories();
            ViewBag.lst = lst;
            return View();
        }

        public ActionResult ViewAllCities()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            List<City> lst = repo.ViewAllCities();
            ViewBag.lst = lst;
            return View();
        }

        public ActionResult DeleteCategory(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // First throws when no category has this id. The row is removed only when
            // SubmitChanges runs.
            Category obj = cxt.Categories.First(x => x.Cat_Id == id);
            cxt.Categories.DeleteOnSubmit(obj);
            cxt.SubmitChanges();
            return RedirectToAction("ViewAllCategories");

        }
        public ActionResult DeleteCity(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // This follows the same lookup, mark and submit steps as DeleteCategory, applied to
            // the Cities table.
            City obj = cxt.Cities.First(x => x.City_Id == id);
            cxt.Cities.DeleteOnSubmit(obj);
            cxt.SubmitChanges();
            return RedirectToAction("ViewAllCities");

        }

        //Post Section
        public ActionResult AddPost()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");

            // These keys must match the submitted field names exactly as spelled, including
            // "Tittle".
            String title = Request["Tittle"];
            String desc = Request["Description"];

            Post post = new Post();
            post.Post_Title = title;
            // New posts start with zero likes and zero dislikes, so their net score in Index
            // starts at 0.
            post.DisLikes = 0;
            post.Likes = 0;
            post.Post_Description = desc;
            // A missing or non-numeric Category or City value makes int.Parse throw before
            // anything is saved.
            post.Cat_ID = int.Parse(Request["Category"]);
            post.City_ID = int.Parse(Request["City"]);
            // The author is the logged-in admin from the session, not a value from the request.
            post.Mem_ID = m.M_ID;

            MemberClass repo = new MemberClass();
            repo.UploadPost(post);
            ViewBag.id = m.M_ID;
            return Redirect("/Admin/Index");
        }
        public ActionResult Update(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // This action only fills the edit form. The submitted form is handled by
            // UpdateFunction.
            Post post = cxt.Posts.First(x => x.Post_ID == id);
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View(post);
        }
        public ActionResult UpdateFunction(Post dto)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            // Only the title and description are copied onto the tracked entity. Likes, DisLikes,
            // Cat_ID, City_ID and Mem_ID keep their stored values whatever the form binds into
            // dto.
            Post post = cxt.Posts.First(x => x.Post_ID == dto.Post_ID);

            post.Post_Title = dto.Post_Title;
            post.Post_Description = dto.Post_Description;
            cxt.SubmitChanges();
            return RedirectToAction("ViewAllPosts");
        }

        public ActionResult DelPost(int id)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            Post obj = cxt.Posts.First(x => x.Post_ID == id);
            cxt.Posts.DeleteOnSubmit(obj);
            cxt.SubmitChanges();
            return RedirectToAction("ViewAllPosts");

        }

        /// <summary>
        /// There is no session check here, so this action runs without a logged-in user.
        /// </summary>
        public ActionResult SearchPost()
        {

            // int.Parse throws if either filter is missing or not a number.
            int category = int.Parse(Request["Category"]);
            int city = int.Parse(Request["City"]);
            Home repo = new Home();
            List<Post> result = repo.Search(category, city);
            if (result != null)
            {
                ViewBag.post = result;
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                return View("Search");
            }
            return RedirectToAction("Index");
        }


        public ActionResult myProfile()
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            if (m.Role.Equals(1))
                return Redirect("~/Member/Index");
            Home repo = new Home();
            ViewBag.memList = cxt.Members.ToList();


            IEnumerable<Post> post = repo.getMyPosts(m.M_ID);

            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.Posts = post;

            // The member is read again from cxt instead of using the session copy, so the view
            // shows the stored profile, including edits made through UpdateProfile.
            Member member = cxt.Members.First(x => x.M_ID.Equals(m.M_ID));


            return View(member);
        }

        [HttpPost]
        public ActionResult UpdateProfile(Member dto)
        {
            Member m = (Member)Session["User"];
            if (m == null)
                return Redirect("~/Home/Log");

            // Overwriting M_ID with the session id means only the logged-in member's own profile
            // is updated, whatever id the form sent. The Member object in the session is not
            // refreshed; myProfile reads the stored data instead.
            dto.M_ID = m.M_ID;
            MemberClass repo = new MemberClass();
            repo.UpdateProfile(dto);
            return RedirectToAction("myProfile");
        }
    }
}
