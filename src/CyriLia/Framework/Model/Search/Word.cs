/*
 * Word position read from SQLite, with each property mapped to a lowercase column: word, x, y, w,
 * h and pageSetId. No primary key is declared.
 */
using CyriLia.Framework.Repository.Search;
using SQLite;

namespace CyriLia.Framework.Model.Search
{
  public class Word : IWord
  {
    [Column("word")]
    public string Contents { get; set; }
    
    [Column("x")]
    public int X { get; set; }
    
    [Column("y")]
    public int Y { get; set; }
    
    [Column("w")]
    public int W { get; set; }
    
    [Column("h")]
    public int H { get; set; }

    [Column("pageSetId")]
    public int PageSetId { get; set; }
  }
}
