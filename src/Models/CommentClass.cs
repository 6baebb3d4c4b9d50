/*
 * Holds one comment's text with its writer's name, as filled by the join in Home.getComments.
 */
namespace Mvc_HowTo.Models
{
    public class CommentClass
    {
        public string Com_Text { get; set; }
        public string M_Name { get; set; }
    }
}
