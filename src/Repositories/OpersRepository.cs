/*
 * Stores and reads web orders, each an order head with its line rows, built from a client's cart
 * and priced by the receipt service. Listing filters by client, search words and state, counts
 * orders per state, pages by order id, then loads that page with its lines and items. When the
 * use_outer_db setting is true, reads also refresh each order's state, and for a single order each
 * line's done quantity, from a second database, and save them back here. Creating saves the head,
 * its lines and the emptied cart in one transaction. Cancelling deletes a head that is not saved
 * in the server and can put its lines back into the client's cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using api.Data;
using api.Dtos.Cart;
using api.Dtos.FatDet;
using api.Dtos.Oper;
using api.Dtos.Receipt;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using api.Methods;
using api.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class OpersRepository : IOpersRepository
    {
        private readonly AppDbContext _context;
        /// <summary>
        /// Second database, only read here. Its order heads are matched by ApiOperId to this
        /// database's OperId, and its lines give the done quantities.
        /// </summary>
        private readonly OuterDbContext _outerContext;
        private readonly ISettingService _settingService;
        private readonly IUserService _userService;
        private readonly ICartsRepository _cartsRepository;
        private readonly IReceiptService _receiptService;
        private readonly ICartMapper _cartMapper;
        private readonly Services.IImagesService _imagesService;
        private readonly IPaymentOptionsRepository _paymentOptionsRepo;
        private readonly IItemMapper _itemMapper;
        public OpersRepository(AppDbContext context, OuterDbContext outerContext, ISettingService settingService, IUserService userService, ICartsRepository cartsRepository
            , IReceiptService receiptService, ICartMapper cartMapper, Services.IImagesService imagesService, IPaymentOptionsRepository paymentOptionsRepo, IItemMapper itemMapper)
        {
            _context = context;
            _outerContext = outerContext;
            _settingService = settingService;
            _userService = userService;
            _cartsRepository = cartsRepository;
            _receiptService = receiptService;
            _cartMapper = cartMapper;
            _imagesService = imagesService;
            _paymentOptionsRepo = paymentOptionsRepo;
            _itemMapper = itemMapper;
        }
        /// <summary>
        /// Filters, counts and pages in two queries. The first, with all filters, yields only the
        /// ids of one page. The second loads those heads with lines and items. The result carries
        /// the page, the total after filters and three per-state counts.
        /// </summary>
        public async Task<PaginatedOpersDto> GetOpersAsync(OperFileters operFileters)
        {
            var operHeadQuery = _context.OperHeads.AsQueryable();

            // When no client has the given id, no client filter is applied and the query stays
            // over all heads.
            if (operFileters.ClientId != null)
            {
                var client = await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == operFileters.ClientId);
                if (client != null)
                {
                    // Starts again from the full table, which is fine because this is the first
                    // filter. A head belongs to the client if it matches the client's account id
                    // or its uuid, and a null id or uuid never matches.
                    operHeadQuery = _context.OperHeads.Where(o => client.AccId != null && o.BasicAccId == client.AccId || client.Uuid != null && o.AccUuid == client.Uuid);
                }
            }

            if (!string.IsNullOrWhiteSpace(operFileters.SearchQuery))
            {
                // Each word adds one more Where, so all words must match. For "Ali 42", the name
                // must contain "Ali", and the head must either have a name containing "42" or
                // OperId 42.
                var words = operFileters.SearchQuery.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var word in words)
                {
                    var pattern = $"%{word}%";
                    if (int.TryParse(word, out var operIdValue))
                    {
                        operHeadQuery = operHeadQuery.Where(i =>
                            EF.Functions.Like(i.AccUuName, pattern) || i.OperId == operIdValue);
                    }
                    else
                    {
                        operHeadQuery = operHeadQuery.Where(i => EF.Functions.Like(i.AccUuName, pattern));
                    }
                }
            }

            // These counts are taken before the state filter below, so they follow the client and
            // search filters whatever state is requested.
            var countOrdersReadyCount = await operHeadQuery.CountAsync(o => o.OrderState == (byte)OrderStatus.NewOrder);
            var countOrdersUnderReview = await operHeadQuery.CountAsync(o => o.OrderState == (byte)OrderStatus.UnderReview);
            var countOrdersRejected = await operHeadQuery.CountAsync(o => o.OrderState == (byte)OrderStatus.Rejected);

            operHeadQuery = operFileters.OrderState == null
                ? operHeadQuery
                : operHeadQuery.Where(o => o.OrderState == (int)operFileters.OrderState.Value);

            operHeadQuery = operFileters.IsDescending
                ? operHeadQuery.OrderByDescending(s => s.OperId)
                : operHeadQuery.OrderBy(s => s.OperId);

            // This total is the count after every filter and is what the page count is based on.
            var totalOrdersCount = await operHeadQuery.CountAsync();

            // Skip is PageSize × (PageNumber − 1). With PageNumber 3 and PageSize 20, ids 41 to 60
            // of the ordered list are taken. A PageNumber below 1 gives a negative Skip.
            var pagedOperIds = await operHeadQuery
               .Select(o => o.OperId)
               .Skip(operFileters.PageSize * (operFileters.PageNumber - 1))
               .Take(operFileters.PageSize)
               .ToListAsync();

            // The ids already carry every filter, so the reload starts from the plain table.
            operHeadQuery = _context.OperHeads.AsQueryable();

            var pagedOperHeads = operHeadQuery
                .Where(o => pagedOperIds.Contains(o.OperId))
                .Include(o => o.FatDets).ThenInclude(f => f.Item);

            // Contains does not keep the order of the id list, so the loaded heads are sorted
            // again in the same direction.
            var pagedOperHeadsOrdered = operFileters.IsDescending
                            ? pagedOperHeads.OrderByDescending(s => s.OperId)
                            : pagedOperHeads.OrderBy(s => s.OperId);

            var paginatedOperHeads = await pagedOperHeadsOrdered.ToListAsync();

            // The state refresh runs one outer query and one save per head on the page, one after
            // another, and changes the loaded entities before they are mapped.
            var useOuterDb = await _settingService.GetBoolAsync("use_outer_db");
            if (useOuterDb == true)
            {
                foreach (var operHead in paginatedOperHeads)
                {
                    await UpdateOperOrderState(operHead);
                }
            }

            // Each line is mapped with its item through the item mapper. This needs the lines and
            // items included by the load above.
            var operDtos = paginatedOperHeads.Select(oper =>
            {
                return oper.ToDto(oper.FatDets.Select(f => f.ToDto(_itemMapper.ToDto(f.Item))).ToList());
            }).ToList();

            return new PaginatedOpersDto(operFileters.PageNumber, operFileters.PageSize, totalOrdersCount, operDtos, countOrdersReadyCount, countOrdersRejected, countOrdersUnderReview);
        }
        /// <summary>
        /// Returns null both when the order does not exist and when a clientId is given that does
        /// not own it, so callers cannot tell these cases apart.
        /// </summary>
        public async Task<OperDto?> GetOperAsync(int operId, int? clientId = null)
        {
            var oper = await _context.OperHeads
                    .Include(o => o.FatDets).ThenInclude(f => f.Item)
                    .FirstOrDefaultAsync(o => o.OperId == operId);

            if (oper == null || !await IsClientOperAsync(oper, clientId)) { return null; }

            // For a single order, the done quantity of every line is refreshed as well as the
            // state, and each line costs its own outer queries and save.
            var useOuterDb = await _settingService.GetBoolAsync("use_outer_db");
            if (useOuterDb == true)
            {
                await UpdateOperOrderState(oper);
                foreach (var fatDet in oper.FatDets)
                {
                    await UpdateFatDetDoneQty(fatDet);
                }
            }

            return oper.ToDto(oper.FatDets.Select(f => f.ToDto(_itemMapper.ToDto(f.Item))).ToList());
        }
        /// <summary>
        /// Builds the order in memory from the cart priced by the receipt service before anything
        /// is written. Every check that fails returns Success false with a message and saves
        /// nothing.
        /// </summary>
        public async Task<CreateOperResult> CreateOperAsync(CreateOrderRequest createOrderRequest, int? bankId = null, IFormFile? image = null)
        {
            // This constant is stored as Profit on every line.
            int importPrice = 1;

            var paymentOptions = await _paymentOptionsRepo.GetPaymentOptionsAsync();

            // An order paid through a bank is not cash on delivery.
            if (bankId == null && paymentOptions.IsCashOnDeliveryEnabled == false)
                return new CreateOperResult { Success = false, ErrorMessage = "Cash On Delivery Is Not Enabled" };

            var user = await _userService.GetWebUser();

            var client = await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == createOrderRequest.ClientId);
            if (client == null)
            {
                return new CreateOperResult { Success = false, ErrorMessage = "Client not found." };
            }

            // The cart rows of the client, with their items. They are removed in the same save
            // that adds the order lines.
            var cartItems = await _context.Carts.Include(c => c.Item).Where(c => c.ClientId == createOrderRequest.ClientId).ToListAsync();

            if (cartItems.Count == 0) return new CreateOperResult { Success = false, ErrorMessage = "Cart is empty. Cannot create order." };

            // City, its shipping price, state and country are loaded for the address text and for
            // the shipping expense below.
            var address = await _context.Addresses.Include(a => a.City).ThenInclude(s => s.ShippingPrice).Include(a => a.State).Include(a => a.Country).FirstOrDefaultAsync(a => a.AddressId == createOrderRequest.AddressId);

            if (address == null)
                return new CreateOperResult { Success = false, ErrorMessage = "Invalid Address" };

            var plainAddress = AddressHelper.FormatAddress(address);

            // When bankId is null, or no bank has that GenAccId, bank stays null and the order is
            // recorded as paid with pay method 1.
            var bank = await _context.Banks.FirstOrDefaultAsync(b => b.GenAccId == bankId);

            // All line and total values come from the receipt service, and this method copies them
            // without working them out again.
            var receipt = _cartMapper.ToReceipt(cartItems);
            var receiptValues = await _receiptService.CalcReceiptValues(receipt);

            List<FatDet> fatDets = new List<FatDet>();
            foreach (var fat in receiptValues.ReceiptItemsValues)
            {
                // FatItemNo is the 1-based position of the line in the priced list. ModiFatQty is
                // quantity times UnitConvert, for example 3 × 12 = 36, and it is null when the
                // item has no UnitConvert.
                var orderItem = new FatDet
                {
                    OperId = null,
                    UnitId = fat.Item.UnitId,
                    UnitConvert = fat.Item?.UnitConvert,
                    FatItemNo = receiptValues.ReceiptItemsValues.IndexOf(fat) + 1,
                    FatQty = fat.Quantity,
                    ModiFatQty = fat.Item?.UnitConvert is decimal unitConvert ? fat.Quantity * unitConvert : null,
                    DoneFatQty = 0,
                    FatPrice = fat.Price,
                    FatDiscPer = fat.DiscountPer,
                    FatDiscValue = fat.DiscountValue,
                    FatAddPer = fat.Item?.TaxPer,
                    FatAddPriceValue = 0,
                    FatDiscPrice = fat.PriceWithDisc,
                    FatPriceWithTax = fat.PriceWithTax,
                    FatDiscValueWithTax = fat.DiscountValue,
                    FatValue = fat.ValueWithDisc, // after discount
                    FatNetValue = fat.NetValue, // before tax
                    FatNetPrice = fat.NetPrice, // before tax
                    FatAddValue = fat.TaxValue,
                    FatValueWithTax = fat.NetValueWithTax,
                    Profit = importPrice,
                    FreeQty = 0,
                    Notes = null
                };
                fatDets.Add(orderItem);
            }

            var totalValue = receiptValues.TotalValue;
            var discountPer = receiptValues.DiscountPer;
            var discountValue = receiptValues.DiscountValue;
            var addPer = receiptValues.AddPer;
            var addValue = receiptValues.AddValue;
            var totalNet = receiptValues.TotalNet;
            var totalCashValue = totalNet;
            var totalNetWithTax = receiptValues.TotalNetWithTax;
            var totalTaxValue = receiptValues.TotalTaxValue;
            var totalTaxPer = receiptValues.TotalTaxPer;
            // Shipping is the price of the address's city. When the city has no shipping price,
            // this value and the sum below are null, because lifted decimal addition with null
            // gives null.
            var orderExpensesValue = address.City.ShippingPrice?.Price;
            var netValueWithTaxAndExpenses = totalNetWithTax + orderExpensesValue;
            // Pay method 1 with zero bank values is used unless a bank was found. With a bank it
            // is 3, and SarafCashValue is the full total with tax and shipping.
            int payMethodId = 1;
            decimal? sarafCashValue = 0;
            int? sarafAccId = 0;
            if (bank != null)
            {
                sarafAccId = bank.AccId;
                payMethodId = 3;
                sarafCashValue = netValueWithTaxAndExpenses;
            }

            var date = DateTime.UtcNow;

            // A client's own EmployAccId is used when it is set and not zero. Otherwise the web
            // user's DefEmployAccId is used, and its Value throws when that is null.
            var employAccId = client.EmployAccId.GetValueOrDefault() != 0 ? client.EmployAccId!.Value : user.DefEmployAccId!.Value;

            // Created, order and due dates are the same UTC day written as a yyyyMMdd integer.
            // Every new web order starts as NewOrder with IsSavedInServer 0, which keeps it
            // cancellable.
            var orderHeader = new OperHead
            {
                OperCode = 0,
                OperTime = date.ToString("HH:mm:ss"),
                BasicAccId = client.AccId,
                CreatedUserId = user.UserId,
                ClientAccId = user.DefBoxAccId,
                EmployId = employAccId,
                IntCreatedDate = int.Parse(date.ToString("yyyyMMdd")),
                IntOperDate = int.Parse(date.ToString("yyyyMMdd")),
                IntOperDueDate = int.Parse(date.ToString("yyyyMMdd")),
                SectionTypeNo = 10,
                OperValue = totalValue,
                OperDiscPer = discountPer,
                OperDiscValue = discountValue,
                OperDiscValueWithTax = discountValue,
                OperAddPer = addPer,
                OperAddValue = addValue,
                OperAddValueWithTax = addValue,
                OperNetValue = totalNet,
                OperExpenseValue = orderExpensesValue,
                OperNetValueWithTaxAndExp = netValueWithTaxAndExpenses,
                CashValue = 0,
                ResideValue = null,
                TaxPer = totalTaxPer,
                TaxValue = totalTaxValue,
                OperNetValueWithTax = totalNetWithTax,
                OperProfit = 0,     // ribhy => profit
                IsFormForFat = 1,
                IsFormHasAffectOnStock = 1,
                IsFormForOutputStock = 1,
                StorId = 0,
                CompId = -1,
                BranchId = 0,
                IsSavedInServer = 0,
                RefrenceId = "",
                SaveErrorMes = "",
                SenderOperId = 10000,
                Notes = createOrderRequest.Notes,
                LocationCode = createOrderRequest.LocationCode,
                LocationName = createOrderRequest.LocationName,
                IsReviewFromSender = 0,
                IsForPriceWithTax = 0,
                ExtendTime = date,
                ExtendTime2 = date,
                InStorId = 0,
                SarafAccId = sarafAccId,
                SarafCashValue = sarafCashValue,    // if paymethod is cash sarafValue is 0 if not equal to the net value
                PayMethodId = (byte)payMethodId,
                CityId = 0,
                CountryId = 0,
                AddressId = 0,
                AddressUuid = "",
                TaxFileNo = "",
                TaxRecordNo = "",
                NationalNo = "",
                PayByCashOnly = 0,
                PriceId = client.PriceId,
                EmployAccId = 0,
                Email = client.Email,
                AccBarcode = "",
                AccUuid = client.Uuid,
                AccUuName = client.Name,
                AccUuAddress = plainAddress,
                Tel1 = address.PhoneNumber,
                IsWeb = 1,
                OrderState = (byte)OrderStatus.NewOrder
            };

            // The head, its lines and the emptied cart are saved together, or none of them.
            await using var transaction = await _context.Database.BeginTransactionAsync();
            // This first save makes the database assign OperId. The image file name and every
            // line's OperId need that id.
            await _context.OperHeads.AddAsync(orderHeader);
            await _context.SaveChangesAsync();

            // Upload and update image
            if (image != null && image.Length > 0)
            {
                // The image is named after the new OperId, and its path is appended to Notes after
                // a comma. This happens before the commit, so a later failure rolls back the rows
                // but not the uploaded file.
                string imagePath = await _imagesService.UploadFileAsync("orders", image, orderHeader.OperId.ToString());
                orderHeader.Notes += $",{imagePath}";
                _context.OperHeads.Update(orderHeader);
                await _context.SaveChangesAsync();
            }

            // The lines were built with OperId null and get the saved head's id only now.
            foreach (var fat in fatDets)
            {
                fat.OperId = orderHeader.OperId;
            }

            // Lines and cart removal go in one save, and the commit after it makes the head, lines
            // and removal final together.
            await _context.FatDets.AddRangeAsync(fatDets);
            _context.Carts.RemoveRange(cartItems);
            await _context.SaveChangesAsync();
            await transaction.CommitAsync();

            return new CreateOperResult { Success = true, Oper = orderHeader };
        }
        /// <summary>
        /// Removes an order that is not yet saved in the server. When restoreItemsToCart is true,
        /// it adds the order's lines back to the owning client's cart through the carts repository.
        /// </summary>
        public async Task<DeleteOperResponse> CancelOrderAsync(int operId, bool? restoreItemsToCart, int? clientId = null)
        {
            var operHead = await _context.OperHeads.FirstOrDefaultAsync(o => o.OperId == operId);

            List<FatDet> fatDets = new List<FatDet>();
            // Lines are read only when they will be restored, and before the head is deleted.
            if (restoreItemsToCart == true)
            {
                fatDets = await _context.FatDets.Where(f => f.OperId == operId).ToListAsync();
            }

            if (operHead == null || !await IsClientOperAsync(operHead, clientId))
            {
                return new DeleteOperResponse
                {
                    Status = StatusCodes.Status404NotFound,
                    Message = "Order not found."
                };
            }

            // An order with IsSavedInServer 1 is never deleted here.
            if (operHead.IsSavedInServer == 1)
            {
                return new DeleteOperResponse
                {
                    Status = StatusCodes.Status400BadRequest,
                    Message = "Cannot cancel an order that is saved in the server."
                };
            }

            // The items go back to the cart of the order's client, so without one the order stays.
            var client = restoreItemsToCart != true ? null : await _context.ClientInfos.FirstOrDefaultAsync(client =>
                    (client.AccId != null && operHead.BasicAccId == client.AccId) ||
                    (client.Uuid != null && operHead.AccUuid == client.Uuid));
            if (restoreItemsToCart == true && client == null)
            {
                return new DeleteOperResponse
                {
                    Status = StatusCodes.Status400BadRequest,
                    Message = "Client not found."
                };
            }

            // The head is deleted and saved before any cart row is added. A failure while adding
            // to the cart therefore leaves the order already gone.
            _context.OperHeads.Remove(operHead);
            await _context.SaveChangesAsync();

            string message = "";
            if (restoreItemsToCart == true)
            {
                List<Cart> cart = new List<Cart>();
                // Each line becomes a cart row with the line's unit and FatQty as quantity, and is
                // added one at a time. UnitId and FatQty are taken with Value, which throws when
                // either is null.
                foreach (var fatDet in fatDets)
                {
                    var cartItem = new Cart
                    {
                        ClientId = client.ClientId,
                        UnitId = fatDet.UnitId!.Value,
                        Quantity = fatDet.FatQty!.Value,
                        Item = fatDet.Item
                    };
                    cart.Add(cartItem);
                    await _cartsRepository.AddCartItem(cartItem);
                }
                // The count reported is the number of lines handed to the carts repository.
                message = $" {cart.Count} items restored to cart.";
            }

            return new DeleteOperResponse
            {
                Status = StatusCodes.Status200OK,
                Message = $"Order cancelled successfully." + message
            };

        }

        // A customer's own orders are those of the client's account or uuid, as in GetOpersAsync.
        private async Task<bool> IsClientOperAsync(OperHead operHead, int? clientId)
        {
            // A null clientId skips the check, so any order that was found counts as the caller's.
            return clientId == null || await _context.ClientInfos.AnyAsync(c => c.ClientId == clientId &&
                (c.AccId != null && operHead.BasicAccId == c.AccId || c.Uuid != null && operHead.AccUuid == c.Uuid));
        }

        /// <summary>
        /// Mirrors the state kept in the second database. It applies only to heads saved in the
        /// server and not already Rejected, so Rejected is never left once set here.
        /// </summary>
        private async Task UpdateOperOrderState(OperHead operHead)
        {
            if (operHead != null && operHead.IsSavedInServer == 1 && operHead.OrderState != (byte)OrderStatus.Rejected)
            {
                // Such a head becomes UnderReview unless the matching outer head has status
                // Rejected. When no outer head matches, it stays UnderReview.
                operHead.OrderState = (byte)OrderStatus.UnderReview;

                var orderOperHead = await _outerContext.OperHeads
                    .FirstOrDefaultAsync(o => o.ApiOperId == operHead.OperId);

                if (orderOperHead != null)
                {
                    if (orderOperHead.OperStatus == (int)OrderStatus.Rejected)
                    {
                        operHead.OrderState = (byte)OrderStatus.Rejected;
                    }
                }

                // The head is saved each time, even when the state did not change.
                _context.Update(operHead);
                await _context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Sets a line's done quantity to the sum of FatQty over outer lines of the same unit.
        /// Those lines belong to any outer head whose OrderId is the OperId of the outer head
        /// matching this order. For example, two such rows with 3 and 2 give 5.
        /// </summary>
        private async Task UpdateFatDetDoneQty(FatDet fatDet)
        {
            var orderOperHead = await _outerContext.OperHeads
                .FirstOrDefaultAsync(o => o.ApiOperId == fatDet.OperId);

            if (orderOperHead == null)
            {
                return;
            }

            // Outer lines are matched to this line only by UnitId, so every local line with the
            // same unit gets the same sum.
            var orderFatDets = await _outerContext.FatDets
                .Where(f => f.OperHead!.OrderId == orderOperHead.OperId && f.UnitId == fatDet.UnitId)
                .ToListAsync();

            if (orderFatDets != null && orderFatDets.Count > 0)
            {
                // When no outer line matches, DoneFatQty keeps its stored value and nothing is
                // saved.
                var doneFatQty = orderFatDets.Sum(f => f.FatQty);

                fatDet.DoneFatQty = doneFatQty;
                _context.Update(fatDet);
                await _context.SaveChangesAsync();
            }

        }
    }
}
