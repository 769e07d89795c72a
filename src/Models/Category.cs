/*
 * A self-referencing tree: each Category points to an optional Parent by ParentId and lists its
 * Children and Item products, and both lists start empty.
 */
namespace api.Models;
using System.Collections.Generic;

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int? ParentId { get; set; }
    public Category? Parent { get; set; }
    public ICollection<Category> Children { get; set; } = new List<Category>();

    public ICollection<Item> Products { get; set; } = new List<Item>();
}
