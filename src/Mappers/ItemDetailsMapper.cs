/*
 * Builds unit-level and type-level detail entities from update payloads. The key comes from a
 * separate argument, so the caller decides which unit or type the details belong to.
 */
using api.Dtos.Item;
using api.Models;

namespace api.Mappers
{
    public static class ItemDetailsMapper
    {
        /// <summary>
        /// Copies each payload field as given; no merging with stored details takes place here.
        /// </summary>
        public static UnitDetails ToUnitDetails(this UpdateUnitDetails updateUnitDetails, int unitId)
        {
            return new UnitDetails
            {
                UnitId = unitId,
                DiffQty = updateUnitDetails.DiffQty,
                MaxQty = updateUnitDetails.MaxQty,
                AlertQty = updateUnitDetails.AlertQty,
                UnitDecimalFormat = updateUnitDetails.UnitDecimalFormat,
                DefaultQty = updateUnitDetails.DefaultQty,
                StepQty = updateUnitDetails.StepQty,
                HasQuantityOptions = updateUnitDetails.HasQuantityOptions,
                IsStopped = updateUnitDetails.IsStopped
            };
        }

        /// <summary>
        /// Works like ToUnitDetails but covers the type's info link, video link and description.
        /// </summary>
        public static TypeDetails ToTypeDetails(this UpdateTypeDetails updateTypeDetails, int typeId)
        {
            return new TypeDetails
            {
                TypeId = typeId,
                InfoUrl = updateTypeDetails.InfoUrl,
                VideoUrl = updateTypeDetails.VideoUrl,
                Description = updateTypeDetails.Description
            };
        }
    }
}
