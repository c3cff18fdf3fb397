/*
 * Response shapes for an existence check: ExistsInfo wraps a data list, and each entry says
 * whether the item with that id and name exists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{

      public class ExistsInfo
      {
        public List<SOLRIFENExists> data;
      }

      public class SOLRIFENExists
    {
            public bool    exists      {get; set;}
            public string  id          {get; set;}
            public string  name        {get;  set;}

         }
}
