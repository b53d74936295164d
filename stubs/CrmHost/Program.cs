// Stand-in for the Dynamics CRM 2011 server: does the host's part for one plug-in step.
// Usage: mono CrmHost.exe <file.json>
// The file names the plug-in type, the message, stage, target and images, and the records to preload.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono CrmHost.exe <file.json>");
                return 2;
            }

            JObject step = JObject.Parse(File.ReadAllText(args[0]));

            OrganizationService service = new OrganizationService();
            foreach (JObject record in step.Value<JArray>("records") ?? new JArray())
                service.Create(ReadEntity(record));
            service.Log = Console.Out;

            PluginExecutionContext context = new PluginExecutionContext
            {
                MessageName = (string)step["message"],
                Stage = (int)step["stage"],
                UserId = step["userId"] != null ? new Guid((string)step["userId"]) : Guid.NewGuid()
            };
            Entity target = ReadEntity((JObject)step["target"]);
            // Target is always an Entity here, while for Delete CRM passes an EntityReference.
            context.InputParameters["Target"] = target;
            ReadImages(step.Value<JObject>("preImages"), context.PreEntityImages);
            ReadImages(step.Value<JObject>("postImages"), context.PostEntityImages);

            // The plug-in is built with its parameterless constructor, so no configuration strings
            // reach it, unlike CRM, which passes the unsecure and secure configuration to a
            // two-string constructor when the class has one.
            IPlugin plugin = (IPlugin)Activator.CreateInstance(Type.GetType((string)step["plugin"], true));
            Console.WriteLine("Execute {0} on {1} {2} {3}, stage {4}", plugin.GetType().Name, context.MessageName, target.LogicalName, target.Id, context.Stage);
            plugin.Execute(new ServiceProvider(context, service, Console.Out));

            Console.WriteLine("Target {0} {1}", target.LogicalName, target.Id);
            foreach (KeyValuePair<string, object> attribute in target.Attributes)
                Console.WriteLine("    {0} = {1}", attribute.Key, OrganizationService.Format(attribute.Value));
            return 0;
        }

        private static void ReadImages(JObject images, EntityImageCollection collection)
        {
            if (images == null)
                return;
            foreach (KeyValuePair<string, JToken> image in images)
                collection[image.Key] = ReadEntity((JObject)image.Value);
        }

        /// <summary>
        /// Reads {"logicalName": …, "id": …, "attributes": {…}} into an Entity.
        /// </summary>
        private static Entity ReadEntity(JObject json)
        {
            Entity entity = new Entity((string)json["logicalName"]);
            if (json["id"] != null)
                entity.Id = new Guid((string)json["id"]);
            foreach (KeyValuePair<string, JToken> attribute in json.Value<JObject>("attributes") ?? new JObject())
                entity[attribute.Key] = ReadValue(attribute.Value);
            return entity;
        }

        /// <summary>
        /// Strings, numbers and booleans as they are; {"logicalName", "id", "name"} as an EntityReference;
        /// {"value": n} as an OptionSetValue.
        /// </summary>
        private static object ReadValue(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Object:
                    if (value["value"] != null)
                        return new OptionSetValue((int)value["value"]);
                    return new EntityReference((string)value["logicalName"], new Guid((string)value["id"])) { Name = (string)value["name"] };
                case JTokenType.Integer:
                    return (int)value;
                case JTokenType.Float:
                    return (decimal)value;
                case JTokenType.Boolean:
                    return (bool)value;
                case JTokenType.Null:
                    return null;
                default:
                    return (string)value;
            }
        }
    }
}
