using System;

namespace PelviMex.AddOn
{
    /// <summary>
    /// Provides warranty data for that was reported 
    /// </summary>
    public class WarrantyTrackingData : IWarrantyData 
    {
        /// <summary>
        /// Constructs an instance of IWarrantyData representing the given end date, shipping date, or country code
        /// </summary>                       
        /// <param name="endDate">The end date of the warranty</param>
        /// /// <param name="shipDate">The ship date of the hardware.</param>
        /// /// <param name="country">The country code for where the hardware was shipped.</param>
        public WarrantyTrackingData(string endDate, string shipDate, string country)
        {
            // Dates and the country code stay raw strings with no parsing or format check, so
            // consumers must handle any form, including null.
            this.EndDate = endDate;
            this.ShipDate = shipDate;
            this.CountryCode = country;
        }

        /// <inheritdoc cref = "IWarrantyData"/>
        public String EndDate { get; private set; }
        /// <inheritdoc cref = "IWarrantyData"/>
        public String ShipDate { get; private set; }
        /// <inheritdoc cref = "IWarrantyData"/>
        public String CountryCode { get; private set; }
    }
}
