/*
 * Keeps one optional KindDetails row per kind, holding a stopped flag and a replacement name, and
 * creates that row on the first change. Both methods look the row up by KindId, insert a new row
 * when none exists and otherwise change only their own column. Each call saves at once, so the two
 * settings can be changed independently and in any order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class KindsDetailsRepository : IKindsDetailsRepository
    {
        private readonly AppDbContext _context;
        public KindsDetailsRepository(AppDbContext context) { _context = context; }

        public async Task<KindDetails> UpdateKindIsStopped(int kindId, bool isStopped)
        {
            var existing = await _context.KindsDetails
                .FirstOrDefaultAsync(k => k.KindId == kindId);

            if (existing == null)
            {
                // A new row gets only this flag; NewKindName keeps its default. For example,
                // UpdateKindIsStopped(5, true) with no row yet stores KindId 5, IsStopped true.
                var newEntry = new KindDetails
                {
                    KindId = kindId,
                    IsStopped = isStopped
                };
                await _context.KindsDetails.AddAsync(newEntry);
                await _context.SaveChangesAsync();
                return newEntry;
            }
            else
            {
                // Marking just this property modified makes the save write only the IsStopped
                // column, leaving NewKindName as stored.
                existing.IsStopped = isStopped;
                _context.Attach(existing);
                _context.Entry(existing).Property(k => k.IsStopped).IsModified = true;
                await _context.SaveChangesAsync();
                return existing;
            }
        }

        public async Task<KindDetails> UpdateKindNewName(int kindId, string? newKindName)
        {
            var existing = await _context.KindsDetails
                .FirstOrDefaultAsync(k => k.KindId == kindId);

            if (existing == null)
            {
                // IsStopped keeps its default on a new row, so renaming a kind never stops it.
                var newEntry = new KindDetails
                {
                    KindId = kindId,
                    NewKindName = newKindName
                };
                await _context.KindsDetails.AddAsync(newEntry);
                await _context.SaveChangesAsync();
                return newEntry;
            }
            else
            {
                // A null newKindName is stored as is, clearing any earlier replacement name.
                existing.NewKindName = newKindName;
                _context.Attach(existing);
                _context.Entry(existing).Property(k => k.NewKindName).IsModified = true;
                await _context.SaveChangesAsync();
                return existing;
            }
        }
    }
}
