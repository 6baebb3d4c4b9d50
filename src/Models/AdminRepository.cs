/*
 * Reads and changes members, categories and cities for the admin pages through one data context
 * made with each object. Every write is saved at once by SubmitChanges, so no call relies on
 * another having run first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mvc_HowTo.Models
{
    public class AdminRepository
    {
        DataClassesDataContext cxt = new DataClassesDataContext();

        public List<Member> ViewUsers()
        {
            return cxt.Members.ToList();
        }
        public void RemoveUser(int id)
        {
            // First throws when no member has this id, and then nothing is deleted.
            cxt.Members.DeleteOnSubmit(cxt.Members.First(x => x.M_ID == id));
            cxt.SubmitChanges();
        }
        public void ChangeRole(int id)
        {
            Member m = cxt.Members.First(x => x.M_ID == id);
            // Toggles the role: 1 becomes 2, and any other value, 2 included, becomes 1.
            m.Role = m.Role == 1 ? 2 : 1;
            cxt.SubmitChanges();
        }
        public void AddCategory(Category c)
        {
            cxt.Categories.InsertOnSubmit(c);
            cxt.SubmitChanges();
        }
        public void AddCity(City c)
        {
            cxt.Cities.InsertOnSubmit(c);
            cxt.SubmitChanges();
        }
        public List<Category> ViewAllCategories()
        {
            return cxt.Categories.ToList();
        }
        public List<City> ViewAllCities()
        {
            return cxt.Cities.ToList();
        }
    }
}
