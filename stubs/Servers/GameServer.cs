// Stand-in for the game's own server that the ValdeTro manager talks to: public/auth checks a
// session key with the ValdeTro client and hands out a bearer token, protected/balance gives the
// player's balance, protected/order_pack records an order that stays unpaid until a test's own
// call marks it paid.
using System;
using System.Collections.Generic;
using System.Linq;
using BellaNo;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Answers the game-server paths on top of LocalHttpServer. public/auth turns a session key
    /// that ValdeTroApi.VerifySession accepts into a random bearer token for that user, and every
    /// other path needs that token. An order from protected/order_pack starts unpaid and adds
    /// nothing to the balance until MarkPaid credits its pack, once only. Balances and orders are
    /// kept in memory.
    /// </summary>
    public class GameServer : LocalHttpServer
    {
        public class Order
        {
            public ulong Id;
            public ulong UserId;
            public string Pack;
            public bool Paid;
        }

        static readonly Dictionary<string, int> PackValues = new Dictionary<string, int> { { "pack10", 10 } };

        readonly Dictionary<string, ulong> tokens = new Dictionary<string, ulong>();
        readonly Dictionary<ulong, int> balances = new Dictionary<ulong, int>();
        readonly List<Order> orders = new List<Order>();

        public List<Order> Orders
        {
            get
            {
                lock (this)
                    return orders.ToList();
            }
        }

        /// <summary>A test's own call: the order has been paid, and its pack is credited.</summary>
        public void MarkPaid(ulong orderId)
        {
            lock (this)
            {
                var order = orders.Single(o => o.Id == orderId);
                if (order.Paid)
                    return;
                order.Paid = true;
                balances[order.UserId] = Balance(order.UserId) + PackValues[order.Pack];
            }
        }

        int Balance(ulong userId)
        {
            int balance;
            return balances.TryGetValue(userId, out balance) ? balance : 0;
        }

        static KeyValuePair<int, string> Answer(int status, object body)
        {
            return new KeyValuePair<int, string>(status, JObject.FromObject(body).ToString(Newtonsoft.Json.Formatting.None));
        }

        protected override KeyValuePair<int, string> Handle(HttpRequestData request)
        {
            var path = request.Path.TrimStart('/');
            if (path == "public/auth" && request.Method == "POST")
            {
                ulong userId;
                var key = (string)JObject.Parse(request.Body)["session_key"];
                if (!ValdeTroApi.VerifySession(key, out userId))
                    return Answer(401, new { error = "invalid session" });
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = userId;
                return Answer(200, new { user_uuid = new Guid((int)(userId >> 32), (short)(userId >> 16), (short)userId, new byte[8]).ToString(), token });
            }

            string header;
            ulong user;
            if (!request.Headers.TryGetValue("Authorization", out header) || !header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out user))
                return Answer(401, new { error = "unauthorized" });

            if (path == "protected/balance" && request.Method == "GET")
                return Answer(200, new { balance = Balance(user) });

            if (path == "protected/order_pack" && request.Method == "POST")
            {
                var pack = (string)JObject.Parse(request.Body)["pack_name"];
                if (pack == null || !PackValues.ContainsKey(pack))
                    return Answer(400, new { error = "unknown pack" });
                var order = new Order { Id = (ulong)orders.Count + 1, UserId = user, Pack = pack };
                orders.Add(order);
                return Answer(200, new { order_id = order.Id, status = "unpaid" });
            }
            return Answer(404, new { error = "not found" });
        }
    }
}
