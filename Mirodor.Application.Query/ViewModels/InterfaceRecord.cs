/*
 * Carries one interface call record: direction, method, barcode, raw input and output parameters,
 * result and request number, with nullable start, end and creation times; property names stay in
 * upper case.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class InterfaceRecord
    {
        public int ID { get; set; }
        public string DIRECTION { get; set; }
        public string METHOD { get; set; }
        public string BARCODE { get; set; }
        public DateTime? START_TIME { get; set; }
        public DateTime? END_TIME { get; set; }
        public string PARAM_IN { get; set; }
        public string PARAM_OUT { get; set; }
        public string RESULT { get; set; }
        public DateTime? CREATE_TIME { get; set; }
        public string REQUEST_NO { get; set; }
    }
}
