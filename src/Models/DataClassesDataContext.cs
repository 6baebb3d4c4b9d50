/*
 * Maps five database tables to classes for LINQ to SQL and builds the context that queries them.
 * The connection comes from the HowToConnection entry in the config: its provider name picks a
 * registered DbProviderFactory, that factory makes the connection, and the entry's string is set
 * on it. Each table property hands back the context's table for its class. Keys marked
 * IsDbGenerated are left for the database to fill on insert.
 */
using System.Configuration;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Mvc_HowTo.Models
{
    public class DataClassesDataContext : DataContext
    {
        /// <summary>
        /// ConnectionStrings gives null for a name it lacks, so a missing entry fails inside
        /// Connect on setting.ProviderName with a NullReferenceException.
        /// </summary>
        public DataClassesDataContext() : base(Connect(ConfigurationManager.ConnectionStrings["HowToConnection"])) { }

        static DbConnection Connect(ConnectionStringSettings setting)
        {
            // GetFactory throws when no provider is registered under this name; the connection is
            // returned unopened, and the context opens it when it needs it.
            DbConnection con = DbProviderFactories.GetFactory(setting.ProviderName).CreateConnection();
            con.ConnectionString = setting.ConnectionString;
            return con;
        }

        public Table<Member> Members => GetTable<Member>();
        public Table<Post> Posts => GetTable<Post>();
        public Table<Category> Categories => GetTable<Category>();
        public Table<City> Cities => GetTable<City>();
        public Table<Comment> Comments => GetTable<Comment>();
    }

    [Table(Name = "Member")]
    public class Member
    {
        /// <summary>
        /// On insert the database makes this key, and LINQ to SQL writes the new value back onto
        /// the object after SubmitChanges.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int M_ID { get; set; }
        [Column] public string M_Name { get; set; }
        [Column] public string M_Email { get; set; }
        [Column] public string M_Password { get; set; }
        /// <summary>
        /// As the tests check, role 2 sends a login to the admin feed and role 1 to the member
        /// feed.
        /// </summary>
        [Column] public int Role { get; set; }
        [Column] public int Rank { get; set; }
    }

    [Table(Name = "Post")]
    public class Post
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Post_ID { get; set; }
        [Column] public string Post_Title { get; set; }
        [Column] public string Post_Description { get; set; }
        [Column] public int Likes { get; set; }
        [Column] public int DisLikes { get; set; }
        /// <summary>
        /// Cat_ID, City_ID and Mem_ID hold the keys of the post's category, city and writer; the
        /// searches in Home filter on them.
        /// </summary>
        [Column] public int Cat_ID { get; set; }
        [Column] public int City_ID { get; set; }
        [Column] public int Mem_ID { get; set; }
    }

    [Table(Name = "Category")]
    public class Category
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Cat_Id { get; set; }
        [Column] public string Cat_Name { get; set; }
    }

    [Table(Name = "City")]
    public class City
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int City_Id { get; set; }
        [Column] public string City_Name { get; set; }
    }

    [Table(Name = "Comment")]
    public class Comment
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Com_ID { get; set; }
        [Column] public string Com_Text { get; set; }
        [Column] public int Mem_ID { get; set; }
        [Column] public int Post_ID { get; set; }
    }
}
