/*
 * Serializes one Order with the shared Newtonsoft settings and then with the System.Text.Json
 * options, reads each text back, and prints the JSON beside the read values so the two libraries'
 * output can be compared.
 */
using System;

using VelraTro.Json;

// Id is 2^53 + 1, a value a double cannot hold exactly, so its digits show whether the long
// survives the round trip.
var order = new Order { Id = 9007199254740993, Created = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), Active = true };

var text = Newtonsoft.Json.JsonConvert.SerializeObject(order, Constant.WebApiSerializerSettings);
var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Order>(text, Constant.WebApiSerializerSettings);
Console.WriteLine($"Newtonsoft:       {text} -> Id {read.Id}, Created {read.Created:O}, Active {read.Active}");

text = System.Text.Json.JsonSerializer.Serialize(order, Constant.WebApiSerializerOptions);
read = System.Text.Json.JsonSerializer.Deserialize<Order>(text, Constant.WebApiSerializerOptions);
Console.WriteLine($"System.Text.Json: {text} -> Id {read.Id}, Created {read.Created:O}, Active {read.Active}");

public class Order {
    public long Id { get; set; }
    public DateTime Created { get; set; }
    public bool Active { get; set; }
}
