{ "jugadores": 42, "partidas": 7 }
