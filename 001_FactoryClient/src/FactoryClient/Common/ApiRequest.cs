/*
 * Request body fields (action, credentials, payload) that DoPost sends as JSON.
 */
using System;

namespace FactoryClient
{
    public class ApiRequest
    {
        public String act { get; set; }
        public String UserNo { get; set; }
        public String Token { get; set; }
        public object data { get; set; }

    }
}
