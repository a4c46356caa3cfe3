/*
 * Holds six separate service lists: a general public and private pair, plus public and private
 * pairs for notary and customer audiences. Nothing links the lists, so one entry may appear in
 * several of them.
 */
using System.Collections.Generic;

namespace CyvoNex.Cadastro.Api.Services
{
    public class ServicesConfigurationModel
    {
        public List<ServiceModel> Public { get; set; }
        public List<ServiceModel> Private { get; set; }

        public List<ServiceModel> NotaryPublic { get; set; }
        public List<ServiceModel> NotaryPrivate { get; set; }
        public List<ServiceModel> CustomerPublic { get; set; }
        public List<ServiceModel> CustomerPrivate { get; set; }
    }
}
