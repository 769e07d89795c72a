/*
 * Runs online checkout against an external payment gateway. CreatePaymentSession checks that
 * online payment is on and that the client, cart, stock and address are valid. It then totals the
 * cart through the receipt service plus city shipping, asks the gateway for a hosted session and
 * records a Pending payment for the client. ConfirmPayment takes a webhook request, marks the
 * matching payment Completed by its merchant order id and turns it into an order through the opers
 * repository. ValidateSignature checks a webhook against the key of whichever mode, live or test,
 * the payment settings select.
 */
using api.Constants.Payment;
using api.Dtos.Oper;
using api.Dtos.Payment;
using api.Dtos.Receipt;
using api.Helpers;
using api.Interfaces;
using api.Models;
using api.Repositories;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace api.Services
{
    public class PaymentService : IPaymentService
    {
        private AppDbContext _context;
        private IImagesService _imagesService;
        private ICartMapper _cartMapper;
        private IReceiptService _receiptService;
        private IItemsRepository _itemsRepository;
        /// <summary>
        /// Shared across calls to this instance; CreatePaymentSession rewrites its default headers
        /// on every call.
        /// </summary>
        private HttpClient _httpClient;
        private IOpersRepository _opersRepository;
        private ISettingService _settingService;
        private IPaymentSettingsRepository _paymentSettingsRepo;
        private UrlHelper _urlHelper;
        private IPaymentOptionsRepository _paymentOptionsRepo;
        private IConfiguration _configuration;

        public PaymentService(AppDbContext context, IImagesService imagesService, ICartMapper cartMapper,
            IReceiptService receiptService, IItemsRepository itemsRepository, HttpClient httpClient,
            IOpersRepository opersRepository, ISettingService settingService,
            IPaymentSettingsRepository paymentSettingsRepository, UrlHelper urlHelper,
            IPaymentOptionsRepository paymentOptionsRepo, IConfiguration configuration
            )
        {
            _configuration = configuration;
            _context = context;
            _imagesService = imagesService;
            _cartMapper = cartMapper;
            _receiptService = receiptService;
            _itemsRepository = itemsRepository;
            _httpClient = httpClient;
            _opersRepository = opersRepository;
            _settingService = settingService;
            _paymentSettingsRepo = paymentSettingsRepository;
            _urlHelper = urlHelper;
            _paymentOptionsRepo = paymentOptionsRepo;
        }

        /// <summary>
        /// Each failed check returns a result with Success false and a message instead of throwing.
        /// Checks run in order and the first failure wins, so nothing is sent to the gateway or
        /// written to the database until all have passed.
        /// </summary>
        public async Task<CreatePaymentResult> CreatePaymentSession(CreatePaymentRequest req, IFormFile image = null)
        {
            // 🔹 Validate Payment Options
            var paymentOptions = await _paymentOptionsRepo.GetPaymentOptionsAsync();

            if (!paymentOptions.IsOnlinePaymentEnabled)
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Online Payment Not Enabled"
                };
            }

            // 🔹 Validate Cart
            var client = await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == req.ClientId);
            if (client == null)
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Client not found."
                };
            }

            // Each cart row is loaded with its Item so the receipt steps below can read item data.
            var cartItems = await _context.Carts
                .Include(c => c.Item)
                .Where(c => c.ClientId == req.ClientId)
                .ToListAsync();

            if (cartItems.Count == 0)
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Cart is empty."
                };
            }

            foreach (var item in cartItems)
            {
                // CheckItemInStock has three outcomes: null means the unit was not found, and
                // false means the requested quantity is not available. The loop stops at the first
                // cart row that fails.
                var inStock = await _itemsRepository.CheckItemInStock(item.UnitId, item.Quantity);

                if (inStock == null)
                {
                    return new CreatePaymentResult
                    {
                        Success = false,
                        Message = $"Item {item.UnitId} not found."
                    };
                }

                if (inStock == false)
                {
                    return new CreatePaymentResult
                    {
                        Success = false,
                        Message = $"Item {item.UnitId} is out of stock."
                    };
                }
            }

            // 🔹 Validate Address
            var address = await _context.Addresses
                .Include(a => a.City)
                    .ThenInclude(s => s.ShippingPrice)
                .FirstOrDefaultAsync(a => a.AddressId == req.AddressId);

            if (address == null)
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Invalid Address"
                };
            }

            // 🔹 Calculate Receipt Values
            var receipt = _cartMapper.ToReceipt(cartItems);

            // Totals come from the cart as stored in the database now, not from values sent in the
            // request.
            var receiptValues = await _receiptService.CalcReceiptValues(receipt);
            // A city without a shipping price ships for 0. For example, TotalNetWithTax 205.20
            // plus shipping 30 gives an amount of 235.20.
            var shippingPrice = address.City.ShippingPrice?.Price ?? 0;
            var amount = receiptValues.TotalNetWithTax + shippingPrice;

            // 🔹 Get Kashier credentials from database
            var primaryColor = await _settingService.GetAsync("primary_color");
            var paymentSettings = await _paymentSettingsRepo.GetAsync();

            // && binds tighter than ||, so this reads: no settings, or no merchant id, or live
            // mode missing either live key, or test mode missing either test key. Only the keys
            // for the active mode are required.
            if (paymentSettings == null || string.IsNullOrEmpty(paymentSettings.MerchantId) ||
                paymentSettings.IsLive && (string.IsNullOrEmpty(paymentSettings.ApiKey) || string.IsNullOrEmpty(paymentSettings.SecretKey)) ||
                !paymentSettings.IsLive && (string.IsNullOrEmpty(paymentSettings.TestApiKey) || string.IsNullOrEmpty(paymentSettings.TestSecretKey)))
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Payment settings are not configured properly."
                };
            }

            // Serialized with default System.Text.Json options, so property names go out exactly
            // as written. The amount uses two decimals and invariant culture, so 235.2 is sent as
            // "235.20" with a dot whatever the server culture. The order reference here is a fresh
            // GUID per call, and the webhook points at this API's own base URL.
            var body = new
            {
                maxFailureAttempts = 3,
                amount = amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                currency = "EGP",
                order = $"ORD-{Guid.NewGuid()}",
                merchantId = paymentSettings.MerchantId,
                merchantRedirect = req.MerchantRedirect,
                webhookUrl = $"{_urlHelper.GetBaseUrl()}/api/payment/webhook",
                allowedMethods = paymentOptions.AllowedOnlinePaymentMethods,

                interactionSource = "external",
                display = "en",
                brandColor = primaryColor,

                customer = new
                {
                    email = client.Email,
                    reference = $"CLIENT-{client.ClientId}"
                }
            };

            var json = JsonSerializer.Serialize(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // Cleared first because the HttpClient is reused; without this, each call would add
            // another Authorization and api-key header. The secret key goes in Authorization and
            // the API key in api-key, both picked by IsLive.
            _httpClient.DefaultRequestHeaders.Clear();
            _httpClient.DefaultRequestHeaders.Add("Authorization", paymentSettings.IsLive ? paymentSettings.SecretKey : paymentSettings.TestSecretKey);
            _httpClient.DefaultRequestHeaders.Add("api-key", paymentSettings.IsLive ? paymentSettings.ApiKey : paymentSettings.TestApiKey);

            // 🔹 Determine API base URL (live or test)
            // Kashier:BaseUrl and Kashier:TestBaseUrl settings, by default the public addresses.
            string baseUrl = paymentSettings.IsLive
                ? _configuration["Kashier:BaseUrl"] ?? PaymentConstants.BaseUrl
                : _configuration["Kashier:TestBaseUrl"] ?? PaymentConstants.TestBaseUrl;

            var response = await _httpClient.PostAsync(baseUrl + "/v3/payment/sessions", content);
            // The body is read before the status check so that the text of a failed reply can be
            // returned in the message.
            var rawResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Kashier session failed: " + rawResponse
                };
            }

            KashierSessionDto session;

            try
            {
                // Case-insensitive matching lets the gateway's JSON names bind to the DTO's
                // properties. Any parse exception becomes a failure result.
                session = JsonSerializer.Deserialize<KashierSessionDto>(
                    rawResponse,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true }
                );
            }
            catch
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Failed to parse Kashier response."
                };
            }

            // A reply that parses but has no session URL is rejected; the session object is what
            // goes back to the caller as Data.
            if (session == null || string.IsNullOrEmpty(session.SessionUrl))
            {
                return new CreatePaymentResult
                {
                    Success = false,
                    Message = "Invalid Kashier session data."
                };
            }

            // If one earlier Pending payment for this client is found, it is deleted and saved
            // before the new row is added, so retrying checkout replaces that record.
            var pendingPayment = await _context.Payments
                .FirstOrDefaultAsync(p => p.ClientId == req.ClientId && p.Status == "Pending");

            if (pendingPayment != null)
            {
                _context.Payments.Remove(pendingPayment);
                await _context.SaveChangesAsync();
            }

            // MerchantOrderId is taken from the gateway reply's payment params (null if they are
            // absent), and ConfirmPayment later uses it to find this row. Address, location and
            // notes are stored now because the order is built from them only after payment.
            var payment = new Payment
            {
                ClientId = req.ClientId,
                TransactionId = null,
                MerchantOrderId = session.PaymentParams?.Order,
                AddressId = req.AddressId,
                LocationCode = req.LocationCode,
                LocationName = req.LocationName,
                Amount = amount,
                PaymentMethod = null,
                Status = "Pending",
                Notes = req.Notes,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };

            await _context.Payments.AddAsync(payment);
            // Saved before the upload so that the row's PaymentId is set and can name the uploaded
            // file.
            await _context.SaveChangesAsync();

            if (image != null && image.Length > 0)
            {
                // The image is stored in the payments folder under the payment id. If the upload
                // throws, the exception propagates and the Pending payment stays saved.
                await _imagesService.UploadFileAsync("payments", image, payment.PaymentId.ToString());
            }

            return new CreatePaymentResult
            {
                Success = true,
                Message = "Payment session created successfully.",
                Data = session
            };
        }

        /// <summary>
        /// Looks up the payment by the merchant order id in the webhook data and throws if none
        /// matches. The row is saved as Completed before the order is created, so if order creation
        /// fails the payment stays Completed.
        /// </summary>
        public async Task ConfirmPayment(WebHookRequest webHookRequest)
        {
            var payment = await _context.Payments
                .FirstOrDefaultAsync(p => p.MerchantOrderId == webHookRequest.Data.MerchantOrderId)
                ?? throw new Exception("Payment not found.");

            payment.TransactionId = webHookRequest.Data.TransactionId;
            payment.PaymentMethod = webHookRequest.Data.Method;
            payment.Status = "Completed";
            payment.UpdatedAt = DateTime.UtcNow;

            _context.Payments.Update(payment);
            await _context.SaveChangesAsync();

            // The gateway's method code is matched against bank payment method codes; with no
            // match, BankId is passed as null.
            var bankPaymentMethod = await _context.BankPaymentMethods
                .Include(b => b.Bank)
                .FirstOrDefaultAsync(b => b.PaymentMethodCode == payment.PaymentMethod);

            // The order is built from the values stored on the payment at checkout, not from the
            // webhook.
            var order = new CreateOrderRequest
            {
                ClientId = payment.ClientId,
                AddressId = payment.AddressId,
                LocationCode = payment.LocationCode,
                LocationName = payment.LocationName,
                Notes = payment.Notes
            };

            // A null result from CreateOperAsync becomes an exception; a non-null result is
            // discarded.
            _ = await _opersRepository.CreateOperAsync(order, bankPaymentMethod?.BankId, null)
                ?? throw new Exception("Failed to create order after payment.");
        }

        /// <summary>
        /// Uses the same IsLive switch as session creation and passes that mode's API key to
        /// SignatureValidator as the secret.
        /// </summary>
        public async Task<bool> ValidateSignature(WebHookRequest request, string receivedSignature)
        {
            var paymentSettings = await _paymentSettingsRepo.GetAsync();
            var secret = paymentSettings.IsLive ? paymentSettings.ApiKey : paymentSettings.TestApiKey;
            return SignatureValidator.ValidateSignature(request, receivedSignature, secret);
        }
    }
}
