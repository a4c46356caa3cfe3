/*
 * Carries the single calendar date for which a new daily report is requested, checked by the
 * DateOnly attribute.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.DailyReport
{
    public class PkiBrazilDailyReportCreateRequest
    {
        [DateOnly]
        public DateTime Date { get; set; }
    }
}
