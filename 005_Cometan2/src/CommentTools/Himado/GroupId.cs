/*
 * Plain string holder for one group's id, last response, rate, source code and official flag.
 */
namespace CommentTools.Himado
{
   public class GroupId
   {
      public string  id { get; set; }
      public string last_res { get; set; }
      public string rate { get; set; }
      public string source { get; set; } 
      public string official { get; set; }   //ひまわりでは使用していない
   }
}
