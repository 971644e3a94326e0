global using Backend.Helpers;
global using Backend.Hubs;
global using Backend.Models;
global using Microsoft.AspNetCore.SignalR;
