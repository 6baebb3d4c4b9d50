/*
 * Serves the public pages of a posting site through LINQ queries: the home feed, sign-up, login,
 * post details and search by category or city. It reads through one shared data context and a Home
 * helper that handles adding members, login, comments and search. Successful sign-up or login
 * stores the Member in Session["User"], and admins are sent to a separate area. Most pages also
 * put the category and city lists into ViewBag.
 */
using Mvc_HowTo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Mvc_HowTo.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Created with each controller instance and shared by every action in it, so all queries
        /// in a request use one context.
        /// </summary>
        DataClassesDataContext cxt = new DataClassesDataContext();
        // GET: Home
        public ActionResult Index()
        {
            ViewBag.memList = cxt.Members.ToList();
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            // Ranks posts by net score, so 10 likes and 3 dislikes (7) comes before 5 likes and 0
            // dislikes (5); the query is deferred and runs only when the view enumerates it.
            var t = cxt.Posts.OrderByDescending(x => x.Likes - x.DisLikes);  
            return View(t);
        }
        public ActionResult SignUp()
        {
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.memList = cxt.Members.ToList();
            ViewBag.category = cxt.Categories.ToList();
            return View();
        }

        public JsonResult CheckEmail(string Email)
        {
            try
            {
                // First throws when no member has this email, so true means the email is taken and
                // false means no match or any other failure.
                var t = cxt.Members.First(x => x.M_Email.Equals(Email));
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }
        public ActionResult PostDetail(int id)
        {
           Home h  = new Home();
           Post p =  h.postDetail(id);
           // Only the author's name goes to the view; First throws if no member has the post's
           // Mem_ID.
           Member u  =cxt.Members.First(x =>x.M_ID == p.Mem_ID);
            List<CommentClass> c = h.getComments(id);
            ViewBag.member = u.M_Name;
            ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            ViewBag.comment = c;
            return View(p);
        }
        [HttpPost]
        public ActionResult AddUser(Member dto)
        {
            // Every new sign-up starts as role 1 and rank 1; Login below sends only role 2 to the
            // admin area.
            dto.Role = 1; 
            dto.Rank = 1;
            Home h = new Home();
            h.Add(dto);
            // Reads the saved member back with the same credentials, so t carries the M_ID used in
            // the image file name.
            Member t = h.Login(dto.M_Email,dto.M_Password);
            Session["User"] = t;
            if (Request.Files.Count > 0)
            {
                string fp = "~/Content/Images/";
                // Only the first uploaded file is considered.
                var fl = Request.Files[0];
               string rn = "img" + t.M_ID+".";
              if (fl != null && fl.ContentLength > 0)
                {
                    var filename = Path.GetFileName(fl.FileName);
                    if (Home.IsPicture(filename))
                    {
                        string[] dot = filename.Split('.');
                        // Keeps the text after the last dot, so member 42 uploading "me.photo.png"
                        // gets "img42.png".
                        rn = rn + dot[dot.Length - 1];
                        var path = Path.Combine(Server.MapPath(fp), rn);
                        fl.SaveAs(path);
                        Session["Image"] = rn;
                    }

                }
            }
            return Redirect("/Member/Index");
        }
        
        public ActionResult Login()
        {
            string email = Request["Email"];
            string pass = Request["Password"];
            Home h = new Home();
            Member u  = h.Login(email, pass);
            if(u!=null)
            {
                // Role 2 goes to the admin area and any other role goes to the member area.
                if(u.Role.Equals(2))
                {
                    Session["User"] = u;
                  return Redirect("/Admin/Index");
                }
                Session["User"] = u;
                return Redirect("/Member/Index");
            }
            
            // Relative redirect to the Log action, which shows the Login view again.
            return Redirect("Log");
        }
        public ActionResult Log()
        {
           ViewBag.category = cxt.Categories.ToList();
            ViewBag.City = cxt.Cities.ToList();
            return View("Login");
        }

        [HttpGet]
        public JsonResult Search()
        {
            // int.Parse throws if Category or City is missing or not a number.
            int category = int.Parse(Request["Category"]);
            int city = int.Parse(Request["City"]);
            Home h = new Home();
            List<Post> t = h.Search(category, city);
            if(t!=null)
            {
                 ViewBag.post = t;
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                return Json(t, JsonRequestBehavior.AllowGet);
            }
          
            return Json(null);
        }
        public ActionResult SearchCat(int id)
        {
            Home h = new Home();
            IEnumerable<Post> t = h.SearchPost(id);
            if(t!=null)
            {
                ViewBag.post = t;
                ViewBag.City = cxt.Cities.ToList();
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                return View("Search");
            }
            // A null search result goes back to the home feed instead of an empty Search view.
            return RedirectToAction("Index");
        }
         public ActionResult SearchCity(int id)
        {
            Home h = new Home();
            IEnumerable<Post> t = h.SearchPostByCity(id);
            ViewBag.City = cxt.Cities.ToList();
            if (t!=null)
            {
                ViewBag.post = t; 
                ViewBag.memList = cxt.Members.ToList();
                ViewBag.category = cxt.Categories.ToList();
                ViewBag.City = cxt.Cities.ToList();
                return View("Search");
            }
            return RedirectToAction("Index");
        }
    }
}
