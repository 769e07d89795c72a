/*
 * Shapes for catalogue items and their units, in several levels of detail. ItemDto is the flat
 * full shape, and NItemDto is a slimmer listing shape. ItemDetailsDto adds nested group, kind,
 * variants, units, properties, an offer and the quantity already in the cart. ItemsQueryObject and
 * ItemsFiltersObject carry paging, sorting and filtering input, and the Update classes carry
 * partial edits whose null fields mean "not supplied". ItemPrices, ItemOfferDto and
 * ItemWithQuantity carry intermediate price, offer and stock values, and ItemWithQuantity pairs a
 * Models.Item entity directly with a quantity.
 */
using System.ComponentModel.DataAnnotations;
using api.Models;

namespace api.Dtos.Item
{
    /// <summary>
    /// Every reference-type field is explicitly set to null, which is also the language default.
    /// ImagesUrls is the exception and starts empty.
    /// </summary>
    public class ItemDto
    {
        public int UnitId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public string ItemCode { get; set; } = null;
        public string ItemName { get; set; } = null;
        public string UnitBarcode { get; set; } = null;
        public decimal Price { get; set; }
        public decimal PriceWithTax { get; set; }
        public decimal NetPrice { get; set; }
        public decimal? UnitConvert { get; set; }
        public string UnitName { get; set; } = null;
        public decimal? TaxPer { get; set; } = null;
        public string Notes { get; set; } = null;
        public int? ColorId { get; set; }
        public int? SizeId { get; set; }
        public int? GroupId { get; set; }
        public int? KindId { get; set; }
        public decimal? Quantity { get; set; }
        public bool? AllowSellLessThanZero { get; set; }
        public decimal? DiscountPer { get; set; }
        public string ImageUrl { get; set; } = null;
        public List<string> ImagesUrls { get; set; } = [];
        public string InfoUrl { get; set; } = null;
        public string VideoUrl { get; set; } = null;
        public string Description { get; set; } = null;
        public decimal? DiffQty { get; set; }
        public decimal? MaxQty { get; set; }
        public decimal? AlertQty { get; set; }
        /// <summary>
        /// The byte type limits this to the range 0 through 255.
        /// </summary>
        public byte? UnitDecimalFormat { get; set; }
        public decimal? DefaultQty { get; set; }
        public decimal? StepQty { get; set; }
        public bool? HasQuantityOptions { get; set; }
        public bool? IsStopped { get; set; }
    }

    /// <summary>
    /// A listing shape. Unlike ItemDto, Quantity and AllowSellLessThanZero are non-nullable here,
    /// so a missing value reads as 0 and false.
    /// </summary>
    public class NItemDto
    {
        public int UnitId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public string ItemCode { get; set; } = null;
        public string ItemName { get; set; } = null;
        public string UnitBarcode { get; set; } = null;
        public decimal? UnitConvert { get; set; }
        public string UnitName { get; set; } = null;
        public UnitDetails? UnitDetails { get; set; }
        public TypeDetails? TypeDetails { get; set; }
        public int? GroupId { get; set; }
        public int? KindId { get; set; }
        public string? ImageUrl { get; set; }
        public List<string> ImagesUrls { get; set; } = [];
        public decimal Price { get; set; }
        public decimal PriceWithTax { get; set; }
        public decimal? DiscountPer { get; set; }
        public decimal NetPrice { get; set; }
        public decimal? TaxPer { get; set; } = null;
        public decimal Quantity { get; set; }
        public bool AllowSellLessThanZero { get; set; }
        public string? Notes { get; set; } = null;
    }

    /// <summary>
    /// The richest item shape, combining nested group, kind, variant and property data with prices
    /// and stock.
    /// </summary>
    public class ItemDetailsDto
    {
        public int UnitId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public string ItemCode { get; set; } = null;
        public string ItemName { get; set; } = null;
        public string UnitBarcode { get; set; } = null;
        public decimal? UnitConvert { get; set; }
        public string UnitName { get; set; } = null;
        public UnitDetails? UnitDetails { get; set; }
        public TypeDetails? TypeDetails { get; set; }
        public string? ImageUrl { get; set; }
        public List<string> ImagesUrls { get; set; } = [];
        public string? Color { get; set; }
        public string? Size { get; set; }
        public List<ItemVariantDto> Variants { get; set; } = [];
        public Dtos.Group.GroupDto Group { get; set; }
        public Dtos.Kind.KindDto Kind { get; set; }
        /// <summary>
        /// Typed as object, so any unit shape can be placed here and the serializer writes each
        /// entry using its runtime type.
        /// </summary>
        public List<object> Units { get; set; } = [];
        public decimal Price { get; set; }
        public decimal PriceWithTax { get; set; }
        public decimal? DiscountPer { get; set; }
        public decimal NetPrice { get; set; }
        public decimal? TaxPer { get; set; } = null;
        public List<Dtos.ItemPropertyValue.ItemPropertyValueDto> Properties { get; set; } = [];
        public ItemOfferDto ItemOffer { get; set; } = null;
        /// <summary>
        /// Null by default, so "not in the cart or not looked up" can be told apart from an
        /// explicit 0.
        /// </summary>
        public decimal? QuantityInCart { get; set; } = null;
        public decimal Quantity { get; set; }
        public bool AllowSellLessThanZero { get; set; }
        public string? Notes { get; set; } = null;
    }

    /// <summary>
    /// One sibling variant of an item, carrying its colour and size as text together with its own
    /// prices.
    /// </summary>
    public class ItemVariantDto
    {
        public int UnitId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public string ItemCode { get; set; } = null;
        public string ItemName { get; set; } = null;
        public string UnitBarcode { get; set; } = null;
        public decimal? UnitConvert { get; set; }
        public string UnitName { get; set; } = null;
        public string ImageUrl { get; set; } = null;
        public string? Color { get; set; }
        public string? Size { get; set; }
        public decimal Price { get; set; }
        public decimal PriceWithTax { get; set; }
        public decimal? DiscountPer { get; set; }
        public decimal NetPrice { get; set; }
        public decimal? TaxPer { get; set; } = null;
        public string? Notes { get; set; } = null;
    }

    public class ItemNameDto
    {
        public int UnitId { get; set; }
        public string ImageUrl { get; set; } = null;
        /// <summary>
        /// Unlike the other item shapes, ItemName and UnitName default to an empty string rather
        /// than null, while ImageUrl stays null.
        /// </summary>
        public string ItemName { get; set; } = string.Empty;
        public string UnitName { get; set; } = string.Empty;
    }

    /// <summary>
    /// With nothing supplied, the query asks for page 1 of 20 rows, an empty search, and sorting by
    /// "item_id" in ascending order.
    /// </summary>
    public class ItemsQueryObject
    {
        public int? KindId { get; set; }
        public int? GroupId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public bool? IsAvailable { get; set; }
        public decimal? MinPrice { get; set; }
        public decimal? MaxPrice { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public string SearchQuery { get; set; } = string.Empty;
        public string SortBy { get; set; } = "item_id";
        public bool IsDescending { get; set; } = false;
        /// <summary>
        /// IncludeStoppedItems is a plain bool that defaults to false, while IsStopped is a
        /// nullable filter where null means the field was not given.
        /// </summary>
        public bool IncludeStoppedItems { get; set; }
        public bool? IsStopped { get; set; }
    }

    public class PropertyFilterObject
    {
        /// <summary>
        /// Identifies the group property to match. The match can be made on the raw Value, on
        /// OptionId, or on both.
        /// </summary>
        public int GroupPropertyId { get; set; }
        public string Value { get; set; }
        public int? OptionId { get; set; }
    }

    /// <summary>
    /// Similar to ItemsQueryObject but with a smaller default page size (10 instead of 20), a
    /// nullable IncludeStoppedItems, and list filters for properties, colours and sizes. Each list
    /// starts empty rather than null.
    /// </summary>
    public class ItemsFiltersObject
    {
        public int? GroupId { get; set; }
        public int? KindId { get; set; }
        public int? TypeId { get; set; }
        public int? ItemId { get; set; }
        public bool? AvailableOnly { get; set; }
        public decimal? MinPrice { get; set; }
        public decimal? MaxPrice { get; set; }
        public bool IsDescending { get; set; } = false;
        public bool? IncludeStoppedItems { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public string SearchQuery { get; set; } = string.Empty;
        public string SortBy { get; set; } = "item_id";
        public List<PropertyFilterObject> Properties { get; set; } = new List<PropertyFilterObject>();
        public List<int> Colors { get; set; } = new List<int>();
        public List<int> Sizes { get; set; } = new List<int>();
    }

    /// <summary>
    /// Holds only the list filters from ItemsFiltersObject, and each list starts empty.
    /// </summary>
    public class FiltersQueryObject
    {
        public List<PropertyFilterObject> Properties { get; set; } = new List<PropertyFilterObject>();
        public List<int> Colors { get; set; } = new List<int>();
        public List<int> Sizes { get; set; } = new List<int>();
    }

    /// <summary>
    /// Every field is nullable, so a null means the value was not supplied.
    /// </summary>
    public class UpdateUnitDetails
    {
        /// <summary>
        /// Has no Range attribute, so zero and negative values pass validation.
        /// </summary>
        public decimal? DiffQty { get; set; }
        /// <summary>
        /// RangeAttribute treats null as valid, so this field may be omitted. A supplied value must
        /// be at least 0.0000001 (the bounds are inclusive), so 0 or -1 fails with the message
        /// given. The same rule applies to AlertQty, DefaultQty and StepQty.
        /// </summary>
        [Range(0.0000001, double.MaxValue, ErrorMessage = "Max Quantity must be greater than zero.")]
        public decimal? MaxQty { get; set; }
        [Range(0.0000001, double.MaxValue, ErrorMessage = "Alert Quantity must be greater than zero.")]
        public decimal? AlertQty { get; set; }
        public byte? UnitDecimalFormat { get; set; }
        [Range(0.0000001, double.MaxValue, ErrorMessage = "Default Quantity must be greater than zero.")]
        public decimal? DefaultQty { get; set; }
        [Range(0.0000001, double.MaxValue, ErrorMessage = "Step Quantity must be greater than zero.")]
        public decimal? StepQty { get; set; }
        public bool? HasQuantityOptions { get; set; }
        public bool? IsStopped { get; set; }
    }

    /// <summary>
    /// All three fields are nullable text, so null means "not supplied".
    /// </summary>
    public class UpdateTypeDetails
    {
        public string? InfoUrl { get; set; }
        public string? VideoUrl { get; set; }
        public string? Description { get; set; }
    }

    /// <summary>
    /// An offer that applies to an item. The start and end dates, quantities and discount are all
    /// optional.
    /// </summary>
    public class ItemOfferDto
    {
        public int Id { get; set; }                   
        public string OfferTitle { get; set; }        
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Declared as int? here but as byte? in ItemPrices, so copying a value from this class
        /// into ItemPrices needs an explicit conversion.
        /// </summary>
        public int? OfferPriceId { get; set; }
        public decimal? OfferStartQuantity { get; set; }
        public decimal? FreeQuantity { get; set; }
        public decimal? DiscountPercent { get; set; }
    }

    /// <summary>
    /// A computed set of prices for one unit. DiscountPer and OfferPriceId stay null when no
    /// discount or offer price applies.
    /// </summary>
    public class ItemPrices
    {
        public decimal Price { get; set; }
        public decimal PriceWithTax { get; set; }
        public decimal NetPrice { get; set; }
        public decimal? DiscountPer { get; set; }
        public byte? OfferPriceId { get; set; }
    }

    public class ItemWithQuantity
    {
        /// <summary>
        /// Holds the Models.Item entity itself rather than a DTO, paired with a separate quantity.
        /// </summary>
        public Models.Item Item { get; set; }
        public decimal Quantity { get; set; }
    }
}
