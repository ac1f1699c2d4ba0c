/*
 * Holds one category entry, an Id, a Name and a ProductGroupId, of the kind listed in
 * CategorySettingsAdminModel.Categories.
 */
namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class CategorySourceAdminModel
    {
        public CategorySourceAdminModel()
        {
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int ProductGroupId { get; set; }
    }
}
