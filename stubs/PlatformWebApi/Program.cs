// Stand-in for the Daldavex Messaging platform's web API, serving only what AccountService and
// SubscribersService call, with the subscribers held in memory.
// Start: dotnet run -- --user USER --password PASSWORD --urls http://127.0.0.1:PORT
using System;
using System.Collections.Generic;
using System.Linq;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Models.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var user = app.Configuration["user"];
var password = app.Configuration["password"];
var tokens = new HashSet<string>();
var subscribers = new List<Subscriber>();
var nextId = 1;

bool Authorized(HttpRequest request)
{
    lock (tokens) return tokens.Contains(request.Headers.Authorization.ToString().Replace("Bearer ", ""));
}

app.MapPost("/api/account/login", (UserLogin login) =>
{
    if (login.Username != user || login.Password != password) return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    lock (tokens) tokens.Add(token);
    return Results.Ok(new AuthenticationResponse { Status = LoginStatus.Success, Token = token });
});

app.MapGet("/api/subscribers", (HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    lock (subscribers) return Results.Ok(new ResponseModel<List<Subscriber>> { Count = subscribers.Count, Data = subscribers.ToList() });
});

app.MapPut("/api/subscribers/{id:int}", (int id, Subscriber changed, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    lock (subscribers)
    {
        var index = subscribers.FindIndex(s => s.Id == id);
        if (index < 0) return Results.NotFound();
        changed.Id = id;
        changed.SubscriptionMethod = subscribers[index].SubscriptionMethod;
        subscribers[index] = changed;
    }
    return Results.Ok();
});

app.MapPost("/api/subscribers/deleteMany", (List<int> ids, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    lock (subscribers) subscribers.RemoveAll(s => ids.Contains(s.Id));
    return Results.Ok();
});

app.MapPost("/api/subscribers", (AddSubscribersRequest added, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    lock (subscribers)
    {
        foreach (var subscriber in added.Subscribers)
        {
            subscriber.Id = nextId++;
            subscriber.SubscriptionMethod = added.SubscriptionMethod;
            subscribers.Add(subscriber);
        }
    }
    return Results.Ok();
});

app.Run();
