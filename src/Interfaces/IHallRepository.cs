/*
 * Contract that returns every hall record as an unpaged list.
 */
using api.Models;
namespace api.Interfaces;

public interface IHallRepository
{
    Task<List<Hall>> GetAllAsync();
}
