/*
 * Manages the Categories table, where each row pairs a category name (Category1) with a text
 * (Group_Text). Categories lists the distinct names and seeds a standard set when the table is
 * empty; CategoriesText lists the texts under one name. Adding first checks for an existing
 * identical pair. Deletions remove all matching rows and then save through
 * MinilabData.SaveEntitities. Categories, CategoriesText and AddCategory hold DbLocker.Locker,
 * while the delete and reset methods do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMInterfaces;

namespace OMSqlite2020a
{
    public class CategoriesData : ICategories
    {
        /// <summary>
        /// When the table has no names, the standard set is written and the method calls itself to
        /// read it back. Null is returned only when seeding fails.
        /// </summary>
        public string[] Categories()
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var j = (from p in ent.Categories select p.Category1).Distinct();
                    if (j.Any())
                    {
                        return j.ToArray();
                    }
                }

                // The first context is disposed before seeding, because ResetCategories opens its
                // own. The recursive call re-enters DbLocker.Locker on the same thread, which C#
                // lock (Monitor) allows.
                if (AddStandardCategories())
                {
                    return Categories();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty array for an unknown name. The texts are not deduplicated.
        /// </summary>
        public string[] CategoriesText(string cat)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    return (from p in ent.Categories where p.Category1 == cat select p.Group_Text).ToArray();
                }
            }
        }

        /// <summary>
        /// Replaces the whole table with six fixed pairs: four texts under "Border" and two under
        /// "Surface". Any rows already present are deleted by ResetCategories.
        /// </summary>
        public bool AddStandardCategories()
        {
            return ResetCategories(new List<CategoryLookup>
                                       {
                                           new CategoryLookup { Category = "Border", Text = "Photo Border" },
                                           new CategoryLookup { Category = "Border", Text = "White Border" },
                                           new CategoryLookup { Category = "Border", Text = "Bordure de la photo" },
                                           new CategoryLookup { Category = "Border", Text = "Borders" },
                                           new CategoryLookup { Category = "Surface", Text = "Paper Finish" },
                                           new CategoryLookup { Category = "Surface", Text = "Lustre du papier" },
                                       }.ToArray());
        }

        /// <summary>
        /// Adds the pair only when the same name-and-text pair is absent. Returns false when the
        /// pair already exists; otherwise returns the save result.
        /// </summary>
        public bool AddCategory(string cat, string text)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    if (!(from p in ent.Categories
                          where p.Category1 == cat
                          && p.Group_Text == text
                          select p).Any())
                    {
                        Category c = new Category();
                        {
                            c.Id = Guid.NewGuid();
                            c.Category1 = cat;
                            c.Group_Text = text;
                        };
                        ent.Categories.Add(c);
                        return MinilabData.SaveEntitities(ent);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// No emptiness check is made, so the result is always the save result, even when there was
        /// nothing to remove.
        /// </summary>
        public bool DeleteCategorys()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (Category cat in from p in ent.Categories select p)
                {
                    ent.Categories.Remove(cat);
                }

                return MinilabData.SaveEntitities(ent);
            }
        }

        /// <summary>
        /// Removals and inserts are made on the same context and written by a single SaveEntitities
        /// call. With an empty array, the table is simply cleared.
        /// </summary>
        private static bool ResetCategories(CategoryLookup[] cat)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (Category cate in from p in ent.Categories select p)
                {
                    ent.Categories.Remove(cate);
                }

                foreach (CategoryLookup categoryLookup in cat)
                {
                    Category c = new Category();
                    {
                        c.Id = Guid.NewGuid();
                        c.Category1 = categoryLookup.Category;
                        c.Group_Text = categoryLookup.Text;
                    }
                    ent.Categories.Add(c);
                }

                return MinilabData.SaveEntitities(ent);
            }
        }

        /// <summary>
        /// With no matching pair, nothing is removed, but the save still runs and its result is
        /// returned.
        /// </summary>
        public bool DeleteCategory(string cat, string text)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (Category cate
                    in from p in ent.Categories where p.Category1 == cat && p.Group_Text == text select p)
                {
                    ent.Categories.Remove(cate);
                }

                return MinilabData.SaveEntitities(ent);
            }
        }


        /// <summary>
        /// Removes every text under the given name; an unknown name leads to a save with no
        /// changes.
        /// </summary>
        public bool DeleteCategory(string cat)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (Category cate in
                    from p in ent.Categories where p.Category1 == cat select p)
                {
                    ent.Categories.Remove(cate);
                }

                return MinilabData.SaveEntitities(ent);
            }
        }
    }
}
