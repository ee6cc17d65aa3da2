/*
 * Carries one API call record: user, controller, method and an optional request time, with
 * property names kept in upper case.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class ApiRecord
    {
        public int ID { get; set; }
        public string USER_NAME { get; set; }
        public string CONTROLLER_NAME { get; set; }
        public string METHOD { get; set; }
        public DateTime? REQUEST_TIME { get; set; }
    }
}
