/*
 * Turns Item entities into the DTO shapes used by listings, detail views, variants and offers.
 * ToDto is the self-contained path: it reads the default price class setting, asks the price
 * service for a price, builds image URLs from the item's unit folder and then hands the result to
 * the discount service, blocking on each async call. The other builders only copy prices, images
 * and quantities the caller has already resolved, so they make no service calls. ToDetailsDto
 * reuses ToOfferDto and the Group, Kind and property-value extension mappers.
 */
using System.Collections.Generic;
using System.IO;
using api.Dtos.Group;
using api.Dtos.Item;
using api.Dtos.ItemPropertyValue;
using api.Dtos.Kind;
using api.Helpers;
using api.Interfaces;
using api.Models;
using api.Services;

namespace api.Mappers
{
    public class ItemMapper : IItemMapper
    {
        /// <summary>
        /// Price lookup used only by ToDto.
        /// </summary>
        private IItemPriceService _itemPriceService;
        private IItemDiscountService _itemDiscountService;
        /// <summary>
        /// Resolves image URLs from relative paths under "items"; used only by ToDto.
        /// </summary>
        private IImagesService _imagesService;
        private ISettingService _settingService;
        public ItemMapper(IItemPriceService itemPriceService, IItemDiscountService itemDiscountService, IImagesService imagesService, ISettingService settingService)
        {
            _itemPriceService = itemPriceService;
            _itemDiscountService = itemDiscountService;
            _imagesService = imagesService;
            _settingService = settingService;
        }

        /// <summary>
        /// Each call reads a setting and runs the discount step synchronously through
        /// GetAwaiter().GetResult(), so mapping N items repeats both N times and blocks the calling
        /// thread. quantity and allowSellLessThanZero are copied unchanged and stay null when
        /// omitted.
        /// </summary>
        public ItemDto ToDto(Item item, decimal? quantity = null, bool? allowSellLessThanZero = null)
        {
            // GetIntAsync returns int?, so a null price class id can reach GetItemPrice.
            int? defaultPriceClassId = _settingService.GetIntAsync("default_price_class").GetAwaiter().GetResult();
            // StepQty falls back to 0.125 only when no step is stored and HasQuantityOptions is
            // true. For example, a null StepQty with options on gives 0.125, while options off or
            // missing UnitDetails gives null. ImageUrl looks for a file matching
            // items/<UnitId>/1.*, and ImagesUrls lists the folder items/<UnitId>.
            var itemDto = new ItemDto
            {
                UnitId = item.UnitId,
                TypeId = item.TypeId,
                ItemId = item.ItemId,
                ItemCode = item.ItemCode,
                ItemName = item.ItemName,
                UnitBarcode = item.UnitBarcode,
                Price = _itemPriceService.GetItemPrice(item, defaultPriceClassId),
                UnitConvert = item.UnitConvert,
                UnitName = item.UnitName,
                TaxPer = item.TaxPer,
                Notes = item.Notes,
                SizeId = item.SizeId,
                ColorId = item.ColorId,
                GroupId = item.GroupId,
                KindId = item.KindId,
                Quantity = quantity,
                AllowSellLessThanZero = allowSellLessThanZero,

                InfoUrl = item.TypeDetails?.InfoUrl,
                VideoUrl = item.TypeDetails?.VideoUrl,
                Description = item.TypeDetails?.Description,

                DiffQty = item.UnitDetails?.DiffQty,
                MaxQty = item.UnitDetails?.MaxQty,
                AlertQty = item.UnitDetails?.AlertQty,
                UnitDecimalFormat = item.UnitDetails?.UnitDecimalFormat,
                DefaultQty = item.UnitDetails?.DefaultQty,
                StepQty = item.UnitDetails?.StepQty ?? (item.UnitDetails?.HasQuantityOptions == true ? 0.125m : null),
                HasQuantityOptions = item.UnitDetails?.HasQuantityOptions,
                IsStopped = item.UnitDetails?.IsStopped,
                ImageUrl = _imagesService.GetFileUrl(Path.Combine("items", item.UnitId.ToString(), "1.*")),
                ImagesUrls = _imagesService.GetFilesUrls(Path.Combine("items", item.UnitId.ToString())),
            };

            // Runs last so it receives the fully built DTO, including Price. Its task is waited on
            // before returning, so any changes it makes appear in the returned object.
            _itemDiscountService.PutItemDiscount(itemDto).GetAwaiter().GetResult();
            return itemDto;
        }

        /// <summary>
        /// Copies the images, ItemPrices and available quantity the caller has resolved.
        /// UnitDetails and TypeDetails are passed as entity objects instead of being flattened as
        /// in ToDto, and there is no discount-service step.
        /// </summary>
        public NItemDto NToDto(Item item, string imageUrl, List<string> imagesUrls, ItemPrices itemPrices, decimal availableQuantity, bool allowSellLessThanZero)
        {
            return new NItemDto
            {
                UnitId = item.UnitId,
                TypeId = item.TypeId,
                ItemId = item.ItemId,
                ItemCode = item.ItemCode,
                ItemName = item.ItemName,
                UnitBarcode = item.UnitBarcode,
                UnitConvert = item.UnitConvert,
                UnitName = item.UnitName,
                ImageUrl = imageUrl,
                ImagesUrls = imagesUrls,
                UnitDetails = item.UnitDetails,
                TypeDetails = item.TypeDetails,
                GroupId = item.GroupId,
                KindId = item.KindId,

                // Values recieved from DataBase
                Price = itemPrices.Price,
                PriceWithTax = itemPrices.PriceWithTax,
                DiscountPer = itemPrices.DiscountPer,
                NetPrice = itemPrices.NetPrice,
                TaxPer = item.TaxPer,

                Quantity = availableQuantity,
                AllowSellLessThanZero = allowSellLessThanZero,
                Notes = item.Notes
            };
        }

        /// <summary>
        /// Size, Color, Group, Kind and OfferDet may be null, in which case their fields stay null.
        /// Group and Kind are mapped by their ToDto extensions with no image URL, so their ImageUrl
        /// is null. ItemOffer exists only when the item has an OfferDet.
        /// </summary>
        public ItemDetailsDto ToDetailsDto(
                                       Item item,
                                       string imageUrl,
                                       List<string> imagesUrls,
                                       ItemPrices itemPrices,
                                       Offer? offer,
                                       decimal? quantityInCart,
                                       decimal availableQuantity,
                                       bool allowSellLessThanZero,
                                       List<ItemVariantDto> variants,
                                       List<object> units)
        {
            var itemDetailsDto = new ItemDetailsDto
            {
                UnitId = item.UnitId,
                TypeId = item.TypeId,
                ItemId = item.ItemId,
                ItemCode = item.ItemCode,
                ItemName = item.ItemName,
                UnitBarcode = item.UnitBarcode,
                UnitConvert = item.UnitConvert,
                UnitName = item.UnitName,
                ImageUrl = imageUrl,
                ImagesUrls = imagesUrls,

                UnitDetails = item.UnitDetails,
                TypeDetails = item.TypeDetails,
                Size = item.Size?.SizeName,
                Color = item.Color?.ColorName,
                Group = item.Group?.ToDto(),
                Kind = item.Kind?.ToDto(),
                Variants = variants,
                Units = units,

                // Values recieved from DataBase
                Price = itemPrices.Price,
                PriceWithTax = itemPrices.PriceWithTax,
                DiscountPer = itemPrices.DiscountPer,
                NetPrice = itemPrices.NetPrice,
                TaxPer = item.TaxPer,

                ItemOffer = item.OfferDet != null ? ToOfferDto(item.OfferDet, offer) : null,
                QuantityInCart = quantityInCart,
                Quantity = availableQuantity,
                AllowSellLessThanZero = allowSellLessThanZero,
                Properties = new(),

                Notes = item.Notes
            };

            // PropertiesValues must be loaded; each value is mapped by
            // ItemPropertyValueMapper.ToDto, which also needs its GroupProperty.Property loaded.
            itemDetailsDto.Properties.AddRange(item.PropertiesValues.Select(p => p.ToDto()));
            return itemDetailsDto;
        }
        /// <summary>
        /// A lighter shape for sibling variants with identity, colour, size, one image and the
        /// caller's prices, but no quantity, properties or offer.
        /// </summary>
        public ItemVariantDto ToVariantDto(Item item, string imageUrl, ItemPrices itemPrices)
        {
            return new ItemVariantDto
            {
                UnitId = item.UnitId,
                TypeId = item.TypeId,
                ItemId = item.ItemId,
                ItemCode = item.ItemCode,
                ItemName = item.ItemName,
                UnitBarcode = item.UnitBarcode,
                UnitConvert = item.UnitConvert,
                UnitName = item.UnitName,
                ImageUrl = imageUrl,
                Color = item.Color?.ColorName,
                Size = item.Size?.SizeName,

                // Values recieved from DataBase
                Price = itemPrices.Price,
                PriceWithTax = itemPrices.PriceWithTax,
                DiscountPer = itemPrices.DiscountPer,
                NetPrice = itemPrices.NetPrice,
                TaxPer = item.TaxPer,
                Notes = item.Notes
            };
        }

        /// <summary>
        /// Builds the DTO from loose values only; no Item entity is read.
        /// </summary>
        public ItemNameDto ToNameDto(int unitId, string itemName, string unitName, string imageUrl)
        {
            return new ItemNameDto
            {
                UnitId = unitId,
                ItemName = itemName,
                UnitName = unitName,
                ImageUrl = imageUrl
            };
        }

        /// <summary>
        /// Offer figures come from offerDet, while the title and dates come from offer and are null
        /// when offer is null or a date has no value. For example, an OfferDet with OverQty 3 and
        /// OverFreeQty 1 but no Offer gives OfferStartQuantity 3, FreeQuantity 1, and a null title
        /// and dates.
        /// </summary>
        public ItemOfferDto ToOfferDto(OfferDet offerDet, Offer? offer)
        {
            return new ItemOfferDto
            {
                Id = offerDet.Id,
                OfferTitle = offer?.GenFileName,
                StartDate = offer?.IntOverStartDate.HasValue == true ? DateTimeHelper.ToDate(offer.IntOverStartDate.Value) : null,
                EndDate = offer?.IntOverEndDate.HasValue == true ? DateTimeHelper.ToDate(offer.IntOverEndDate.Value) : null,
                OfferPriceId = offerDet.OverPriceId,
                OfferStartQuantity = offerDet.OverQty,
                FreeQuantity = offerDet.OverFreeQty,
                DiscountPercent = offerDet.OverPer,
            };
        }
    }
}
