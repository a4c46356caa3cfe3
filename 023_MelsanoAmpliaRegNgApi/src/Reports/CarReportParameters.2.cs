/*
 * Parameters for the Car report, holding only its start date.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Reports
{
    public class CarReportParameters
    {
        public DateTimeOffset StartDate { get; set; }
    }
}
