/*
 * Checks the Raspberry pin wrapper against device state read through Host.Pin and set through
 * Host.SetPin. The numbers passed there are physical header pins: GPIO_22, GPIO_23 and GPIO_24 sit
 * at 15, 16 and 18. Output values from 0 to 1 show on the device as 0 to 100, input pins read back
 * what the device holds, and values outside the range are clamped.
 */
using System.Linq;
using BriteLio.Raspberry;
using Xunit;

namespace Tests
{
    public class RaspberryTests
    {
        public RaspberryTests()
        {
            Assert.NotNull(Host.Form);
        }

        [Fact]
        public void OutPinReachesTheDevice()
        {
            var pin = new IOPin(GPIOPin.GPIO_22, IOType.Out);
            pin.Init();
            // A Value of 0.5 shows as 50, so the fraction is scaled by 100.
            pin.Value = 0.5;
            Assert.Equal(50, Host.Pin(15));
            pin.On();
            Assert.Equal(100, Host.Pin(15));
            pin.Off();
            Assert.Equal(0, Host.Pin(15));
            pin.Toggle();
            Assert.Equal(100, Host.Pin(15));
            pin.Value = 0.3;
            // Toggling from a partial 0.3 gives 0, not 100, so any non-zero value counts as on.
            pin.Toggle();
            Assert.Equal(0, Host.Pin(15));
        }

        [Fact]
        public void InPinReadsTheDevice()
        {
            var pin = new IOPin(GPIOPin.GPIO_23, IOType.In);
            pin.Init();
            Host.SetPin(16, 1);
            Assert.Equal(1, pin.Value);
            Host.SetPin(16, 0);
            Assert.Equal(0, pin.Value);
        }

        [Fact]
        public void ValuesPastTheLimitsStopThere()
        {
            var pin = new IOPin(GPIOPin.GPIO_24, IOType.Out);
            pin.Init();
            // A Value of 1.7 stops at 1 and shows as 100, and -0.2 stops at 0.
            pin.Value = 1.7;
            Assert.Equal(1, pin.Value);
            Assert.Equal(100, Host.Pin(18));
            pin.Value = -0.2;
            Assert.Equal(0, pin.Value);
            Assert.Equal(0, Host.Pin(18));
        }

        [Fact]
        public void PinsListsThePinsTheAddOnsSetUpInOrder()
        {
            var pins = Enumerable.Range(0, Raspberry.Pins.Count).Select(Raspberry.Pins.GetPinByIndex).Take(10).ToList();
            // CrawlerClient's seven, then DemoPlugin's three, as their Init set them up.
            Assert.Equal(new[] { 32, 29, 35, 33, 36, 40, 37, 7, 11, 12 }, pins.Select(p => (int)p.Pin));
            // Index 6 is the last of CrawlerClient's seven pins and is an input, while index 9 is
            // the last of DemoPlugin's three and is an output.
            Assert.Equal(IOType.In, pins[6].Type);
            Assert.Equal(IOType.Out, pins[9].Type);
        }
    }
}
