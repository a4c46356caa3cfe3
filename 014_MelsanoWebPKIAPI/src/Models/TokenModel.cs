/*
 * Describes a token and its slot: slot description and manufacturer, label, manufacturer, model,
 * serial number, an initialized flag and RSA mechanisms.
 */
using System;

namespace Melsano.WebPKI.API.Models {
    public class TokenModel {
        public String SlotDescription { get; set; }
        public String SlotManufacturer { get; set; }
        public String Label { get; set; }
        public String Manufacturer { get; set; }
        public String Model { get; set; }
        public String SerialNumber { get; set; }
        public bool Initialized { get; set; }



        public MechanismsModel Mechanisms { get; set; }
    }
}
