-- Entry file: the Lua client runs this file, then calls Main.
function Main()
	print("Lua Main started")
end
