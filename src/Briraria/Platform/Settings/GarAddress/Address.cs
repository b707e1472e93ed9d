/*
 * Holds two init-only settings, an endpoint string and a maximum count of returned values, that
 * can be set only while the object is initialized.
 */
namespace Briraria.Platform.Settings.GarAddress
{
    public class Address
    {
        /// <summary>
        /// <see cref="Briraria.Platform.Settings.GarAddress.Settings.BrirariaGarEndpoint"/>
        /// </summary>
        public string BrirariaGarEndpoint { get; init; }

        /// <summary>
        /// <see cref="Briraria.Platform.Settings.GarAddress.Settings.BrirariaGarMaxReturnValues"/>
        /// </summary>
        public long BrirariaGarMaxReturnValues { get; init; }
    }
}
