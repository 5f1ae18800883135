/*
 * Serves read-only reference data to clients over HTTP GET. Most actions query one set on the
 * injected StorageContext, optionally keep only rows of one user session, sort them and project
 * each row into a DTO. Two actions instead build a deduplicated list of producers from Materials:
 * they keep the newest material for each normalized producer name and turn its region id into a
 * region code using a dictionary loaded from SubjectRFDictionary. No action writes to the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Desktop.Storage;
using Desktop.DTO;

namespace Desktop.Controllers
{
    /// <summary>
    /// The [action] token gives each public method its own route, for example GET
    /// api/Dictionaries/FetchAllCampaigns.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DictionariesController : ControllerBase
    {
        private readonly StorageContext _context;

        public DictionariesController(StorageContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IEnumerable<CampaignDTO>> FetchAllCampaigns()
        {
            // Returns every campaign whatever its session, whereas FetchCampaignDictionary filters
            // by session id.
            var r = await _context.CampaignDictionary
                .OrderBy(e => e.Name)
                .Select(e => new CampaignDTO(e)).ToListAsync();

            return r;
        }

        /// <summary>
        /// A null materialToExclude keeps every material that has a first and last name; a given id
        /// leaves out only that one material.
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<ProducerInfoDTO>> FetchAllProducerInfo(Guid? materialToExclude)
        {
            // Grouping key is the full name, each part upper-cased and trimmed, so " ivan" and
            // "Ivan " with the same last and middle names fall into one group; the newest Created
            // row wins each group.
            var materials = await _context.Materials
            .Where(m => !string.IsNullOrEmpty(m.ProducerName)
            && !string.IsNullOrEmpty(m.ProducerLastName)
            && (m.Id != materialToExclude || materialToExclude == null))
            .GroupBy(el => new { Name = el.ProducerName.ToUpper().Trim(), LastName = el.ProducerLastName.ToUpper().Trim(), MiddleName = (el.ProducerMiddleName ?? String.Empty).ToUpper().Trim() })
            .Select(g => g.OrderByDescending(r => r.Created).First())
            .ToListAsync();

            // Loads all regions into memory keyed by Id, so each material's ProducerRegionId maps
            // to its Code with no query per row.
            var regions = await _context.SubjectRFDictionary
                .Select(s => new { id = s.Id, code = s.Code })
                .ToDictionaryAsync(s => s.id);

            // Only ProducerName is trimmed here, while the other name parts are returned as
            // stored, so the client does not see the upper-cased grouping key. The projection is
            // not materialized: it runs when the result is enumerated during serialization, over
            // lists already in memory.
            var r = materials
                .Select(
                      e => new ProducerInfoDTO
                      {
                          ProducerName = e.ProducerName?.Trim(),
                          ProducerLastName = e.ProducerLastName,
                          ProducerMiddleName = e.ProducerMiddleName,
                          ProducerRegion = e.ProducerRegionId != null ? regions[(Guid)e.ProducerRegionId]?.code : null,
                          ProducerAddress = e.ProducerAddress,
                          ProducerInn = e.ProducerInn,
                          ProducerTypeId = e.ProducerTypeId
                      }
                );
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<ProducerInfoDTO>> FetchAllProducerLastNamsesInfo(Guid? materialToExclude)
        {
            // Unlike FetchAllProducerInfo, only a last name is required. The key puts the last
            // name first and adds a space before each later part even when that part is empty:
            // last " smith", name "Ann" and middle null give "SMITH ANN ", and a missing first
            // name gives "SMITH  " with two trailing spaces.
            var materials = await _context.Materials
            .Where(m => !string.IsNullOrEmpty(m.ProducerLastName)
            && (m.Id != materialToExclude || materialToExclude == null))
            .Select(m =>
            new
            {
                Created = m.Created,
                FullName = (String.Format("{0}", (m.ProducerLastName ?? String.Empty).ToUpper().Trim())
                + String.Format(" {0}", (m.ProducerName ?? String.Empty).ToUpper().Trim())
                + String.Format(" {0}", (m.ProducerMiddleName ?? String.Empty).ToUpper().Trim())),
                Material = m
            })
            .ToListAsync();

            // Grouping runs in memory on the loaded list, and each group keeps the entry with the
            // latest Created.
            var newestMaterials = materials
            .GroupBy(s => s.FullName)
            .Select(g => g.OrderByDescending(r => r.Created).First())
            .Select(m => m.Material);

            var regions = await _context.SubjectRFDictionary
                .Select(s => new { id = s.Id, code = s.Code })
                .ToDictionaryAsync(s => s.id);

            var r = newestMaterials
                .Select(
                      e => new ProducerInfoDTO
                      {
                          ProducerName = e.ProducerName?.Trim(),
                          ProducerLastName = e.ProducerLastName,
                          ProducerMiddleName = e.ProducerMiddleName,
                          ProducerRegion = e.ProducerRegionId != null ? regions[(Guid)e.ProducerRegionId]?.code : null,
                          ProducerAddress = e.ProducerAddress,
                          ProducerInn = e.ProducerInn,
                          ProducerTypeId = e.ProducerTypeId
                      }
                );
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<CampaignDTO>> FetchCampaignDictionary(Guid sid)
        {
            // Only entries whose UserSessionId equals sid are returned, sorted by name; a sid with
            // no entries yields an empty list.
            var r = await _context.CampaignDictionary
                .Where( e => e.UserSessionId == sid)
                .OrderBy(e => e.Name)
                .Select(e => new CampaignDTO(e)).ToListAsync();
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<CommissionDTO>> FetchCommissionDictionary(Guid sid)
        {
            var r = await _context.CommissionDictionary
                .Where(e => e.UserSessionId == sid)
                .OrderBy(e => e.Name)
                .Select(e => new CommissionDTO(e)).ToListAsync();
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<SubjectRFDTO>> FetchSubjectRFDictionary(Guid sid)
        {
            // Session-filtered like the campaign and commission lists, but sorted by Code instead
            // of Name.
            var r = await _context.SubjectRFDictionary
                .Where(e => e.UserSessionId == sid)
                .OrderBy(e => e.Code)
                .Select(e => new SubjectRFDTO(e)).ToListAsync();

            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<MaterialShapeDTO>> FetchMaterialShapeDictionary()
        {
            var r = await _context.MaterialShapeDictionary
                .OrderBy(e => e.Code)
                .Select(e => new MaterialShapeDTO(e)).ToListAsync();

            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<MaterialSubtypeDTO>> FetchMaterialSubtypeDictionary()
        {
            // Asks for each subtype's related MaterialTypes to be loaded before the DTO is built
            // from the entity.
            var r = await _context.MaterialSubtypeDictionary
                .Include(e => e.MaterialTypes)
                .OrderBy(e => e.Code)
                .Select(e => new MaterialSubtypeDTO(e, 1)).ToListAsync();
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<MaterialTypeDTO>> FetchMaterialTypeDictionary()
        {
            // Asks for both related collections, subtypes and producer types, to be loaded for
            // each type.
            var r = await _context.MaterialTypeDictionary
                .Include(e => e.MaterialSubtypes)
                .Include(e => e.ProducerTypes)
                .OrderBy(e => e.Code)
                .Select(e => new MaterialTypeDTO(e, 1)).ToListAsync();

            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<ProducerTypeDTO>> FetchProducerTypeDictionary()
        {
            // There is no OrderBy here or in FetchCustomerTypeDictionary, so the rows come in
            // whatever order the database returns.
            var r = await _context.ProducerTypeDictionary
                .Include(e => e.MaterialTypes)
                .Select(e => new ProducerTypeDTO(e, 1)).ToListAsync();
            return r;
        }

        [HttpGet]
        public async Task<IEnumerable<CustomerTypeDTO>> FetchCustomerTypeDictionary()
        {
            var r = await _context.CustomerTypeDictionary
                .Select(ct => new CustomerTypeDTO(ct))
                .ToListAsync();
            return r;
        }
    }
}
