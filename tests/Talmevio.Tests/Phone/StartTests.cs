/*
 * Checks that the phone app opens on its account tab, with the pending-jobs and QR tabs also
 * listed, and that the cloud notifier ends up registering the phone's mobile id for the signed-in
 * user.
 */
using System.Threading.Tasks;
using Cloud.Data;
using Cloud.Services;
using Client.Mobile.Services;
using Xunit;

namespace Talmevio.Tests.Phone
{
    [Collection("phone")]
    public class StartTests
    {
        private readonly PhoneFixture _phone;

        public StartTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        [Fact]
        public async Task StartsOnTheAccountTabAndRegistersForNotifications()
        {
            var screen = await _phone.WaitFor("2:Account*");
            Assert.Contains("0:Pending jobs", screen);
            Assert.Contains("1:qr.png", screen);

            var anna = _phone.CloudService<CloudStore>().FindUser("anna@contoso.test");
            // Polls up to 100 times at 100 ms, about ten seconds, before asserting; a null mobile
            // id is polled as an empty string.
            for (var i = 0; i < 100 && !_phone.CloudService<PhoneNotifier>().IsRegisteredFor(MobileIdentity.MobileId ?? "", anna); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(_phone.CloudService<PhoneNotifier>().IsRegisteredFor(MobileIdentity.MobileId, anna));
        }
    }
}
