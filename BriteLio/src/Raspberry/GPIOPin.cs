/*
 * Enumerates GPIO pin names; casting a member to int gives its assigned number, not its name
 * suffix, so GPIO_4 converts to 7.
 */
namespace BriteLio.Raspberry
{
    public enum GPIOPin
    {
        GPIO_4 = 7,
        GPIO_17 = 11,
        GPIO_18 = 12,
        GPIO_27 = 13,
        GPIO_22 = 15,
        GPIO_23 = 16,
        GPIO_24 = 18,
        GPIO_25 = 22,
        GPIO_5 = 29,
        GPIO_6 = 31,
        GPIO_12 = 32,
        GPIO_13 = 33,
        GPIO_19 = 35,
        GPIO_16 = 36,
        GPIO_26 = 37,
        GPIO_20 = 38,
        GPIO_21 = 40,
    }
}
