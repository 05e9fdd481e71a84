/*
 * Keeps a first-in, first-out queue of Operation objects in Xamarin.Essentials Preferences, stored
 * as one JSON array under the key "OperationQueue". No copy stays in memory: every method reads
 * the string, deserializes the whole list, and for Enqueue and Dequeue writes the whole list back.
 * The static constructor seeds an empty array before any member runs, and each method still checks
 * for a missing key.
 */
using Newtonsoft.Json;
using QuadaFen.Models;
using System.Collections.Generic;
using Xamarin.Essentials;


namespace QuadaFen.Util
{
    public static class QueueHelper
    {
        static QueueHelper()
        {
            // Only writes when the key is absent, so a queue saved by an earlier run of the app is
            // kept.
            if (Preferences.Get("OperationQueue", null) == null) {
                var jsonString = JsonConvert.SerializeObject(new List<Operation>());
                Preferences.Set("OperationQueue", jsonString);
            }
        }

        public static void Enqueue(Operation operation)
        {
            var jsonString = Preferences.Get("OperationQueue", null);

            // If the key is missing, the stored value becomes a one-item list holding just this
            // operation.
            if (jsonString == null) {
                jsonString = JsonConvert.SerializeObject(new List<Operation> { operation });
                Preferences.Set("OperationQueue", jsonString);
                return;
            }

            var operationQueue = JsonConvert.DeserializeObject<List<Operation>>(jsonString);
            // Appending to the end and taking from index 0 in Dequeue gives first-in, first-out
            // order.
            operationQueue.Add(operation);

            jsonString = JsonConvert.SerializeObject(operationQueue);
            Preferences.Set("OperationQueue", jsonString);
        }

        public static Operation Dequeue()
        {
            var jsonString = Preferences.Get("OperationQueue", null);
            if (jsonString == null) {
                return null;
            }

            var operationQueue = JsonConvert.DeserializeObject<List<Operation>>(jsonString);
            // A missing key, a JSON null or an empty list all return null rather than throwing.
            if (operationQueue == null || operationQueue.Count == 0) {
                return null;
            }
            var operation = operationQueue[0];
            operationQueue.RemoveAt(0);

            jsonString = JsonConvert.SerializeObject(operationQueue);
            // The shortened list is saved before the item is returned, so a dequeued operation is
            // gone from storage even if the caller then fails to handle it.
            Preferences.Set("OperationQueue", jsonString);

            return operation;
        }

        public static bool IsEmpty()
        {
            var jsonString = Preferences.Get("OperationQueue", null);
            if (jsonString == null) {
                return true;
            }

            var operationQueue = JsonConvert.DeserializeObject<List<Operation>>(jsonString);
            return operationQueue.Count == 0;
        }

        public static int Count()
        {
            var jsonString = Preferences.Get("OperationQueue", null);
            if (jsonString == null) {
                return 0;
            }

            var operationQueue = JsonConvert.DeserializeObject<List<Operation>>(jsonString);
            return operationQueue.Count;
        }
    }
}
