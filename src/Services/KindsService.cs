/*
 * Serves product kinds as DTOs. It reads them through the kinds repository and gives each a
 * picture URL, resolved by the images service from the pattern kinds/{KindId}.*. Edits to a kind's
 * stopped flag or name are passed straight to the kinds-details repository, and its returned
 * entity is handed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using api.Dtos.Kind;
using api.Interfaces;
using api.Mappers;
using api.Models;
using api.Repositories;

namespace api.Services
{
    public class KindsService : IKindsService
    {
        private readonly IKindsRepository _kindsRepository;
        private readonly IKindsDetailsRepository _kindsDetailsRepository;
        private readonly IImagesService _imagesService;

        public KindsService(
            IKindsRepository kindsRepository,
            IKindsDetailsRepository kindsDetailsRepository,
            IImagesService imagesService)
        {
            _kindsRepository = kindsRepository;
            _kindsDetailsRepository = kindsDetailsRepository;
            _imagesService = imagesService;
        }

        public async Task<List<KindDto>> GetAllKindsAsync(int? groupId = null)
        {
            var kinds = await _kindsRepository.GetAllKindsAsync(groupId, false);

            // One GetFileUrl call is made per kind, so a list of n kinds makes n image lookups.
            // Path.Combine uses the platform separator, so for KindId 7 the pattern is kinds/7.*
            // on Linux and kinds\7.* on Windows.
            return kinds.Select(g =>
                g.ToDto(_imagesService.GetFileUrl($"{Path.Combine("kinds", $"{g.KindId}.*")}"))
            ).ToList();
        }

        public async Task<List<KindDetailsDto>> GetAllKindsDetailsAsync()
        {
            // Same repository call as the list above, but with no group filter and the flag set to
            // true, and each kind is mapped to the details DTO.
            var kinds = await _kindsRepository.GetAllKindsAsync(null, true);

            return kinds.Select(g =>
                g.ToDetailsDto(_imagesService.GetFileUrl(Path.Combine("kinds", $"{g.KindId}.*")))
            ).ToList();
        }


        /// <summary>
        /// No checks are made here; the result is whatever entity the repository returns after the
        /// update.
        /// </summary>
        public async Task<KindDetails> UpdateKindIsStoppedAsync(int kindId, bool isStopped)
        {
            return await _kindsDetailsRepository.UpdateKindIsStopped(kindId, isStopped);
        }

        public async Task<KindDetails> UpdateKindNewNameAsync(int kindId, string newKindName)
        {
            return await _kindsDetailsRepository.UpdateKindNewName(kindId, newKindName);
        }

    }

}
